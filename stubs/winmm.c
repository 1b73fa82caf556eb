/* Stand-in for the Windows audio device (winmm.dll): the waveOut calls that WinAudio makes. Nothing
   is played; each call prints a line with its handle, and waveOutWrite also the format, the byte
   count and the largest absolute sample it was given. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#pragma pack(push, 1)
typedef struct { uint16_t formatTag, channels; uint32_t sampleRate, avgBytesPerSec; uint16_t blockAlign, bitsPerSample, extraSize; } WaveFormat;
typedef struct { uint8_t *data; uint32_t bufferLength, bytesRecorded; void *user; uint32_t flags, loops; void *next, *reserved; } WaveHeader;
#pragma pack(pop)

typedef struct { WaveFormat format; long id; } Device;

static long opened;

static int say(const char *call, const Device *h)
{
    printf("[winmm] %s handle=%ld\n", call, h->id);
    fflush(stdout);
    return 0;
}

int waveOutOpen(Device **h, uint32_t devId, const WaveFormat *fmt, void *cb, void *inst, uint32_t flags)
{
    Device *d = malloc(sizeof(Device));
    d->format = *fmt;
    d->id = ++opened;
    *h = d;
    return say("waveOutOpen", d);
}

int waveOutPrepareHeader(Device *h, WaveHeader *hdr, uint32_t size) { return say("waveOutPrepareHeader", h); }
int waveOutReset(Device *h) { return say("waveOutReset", h); }
int waveOutUnprepareHeader(Device *h, WaveHeader *hdr, uint32_t size) { return say("waveOutUnprepareHeader", h); }

int waveOutWrite(Device *h, WaveHeader *hdr, uint32_t size)
{
    int peak = 0;
    if (h->format.bitsPerSample == 16)
        for (uint32_t i = 0; i + 1 < hdr->bufferLength; i += 2)
        {
            int s = abs((int16_t)(hdr->data[i] | hdr->data[i + 1] << 8));
            if (s > peak) peak = s;
        }
    printf("[winmm] waveOutWrite handle=%ld format=%u channels=%u rate=%u bits=%u bytes=%u peak=%d\n",
           h->id, h->format.formatTag, h->format.channels, h->format.sampleRate,
           h->format.bitsPerSample, hdr->bufferLength, peak);
    fflush(stdout);
    return 0;
}

int waveOutClose(Device *h)
{
    say("waveOutClose", h);
    free(h);
    return 0;
}
