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
static long handle_of(Device *d) { return d->id; }

int waveOutOpen(Device **h, uint32_t devId, const WaveFormat *fmt, void *cb, void *inst, uint32_t flags)
{
    Device *d = malloc(sizeof(Device));
    d->format = *fmt;
    d->id = ++opened;
    *h = d;
    printf("[winmm] waveOutOpen handle=%ld\n", handle_of(d));
    fflush(stdout);
    return 0;
}

int waveOutPrepareHeader(Device *h, WaveHeader *hdr, uint32_t size)
{
    printf("[winmm] waveOutPrepareHeader handle=%ld\n", handle_of(h));
    fflush(stdout);
    return 0;
}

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
           handle_of(h), h->format.formatTag, h->format.channels, h->format.sampleRate,
           h->format.bitsPerSample, hdr->bufferLength, peak);
    fflush(stdout);
    return 0;
}

int waveOutReset(Device *h)
{
    printf("[winmm] waveOutReset handle=%ld\n", handle_of(h));
    fflush(stdout);
    return 0;
}

int waveOutUnprepareHeader(Device *h, WaveHeader *hdr, uint32_t size)
{
    printf("[winmm] waveOutUnprepareHeader handle=%ld\n", handle_of(h));
    fflush(stdout);
    return 0;
}

int waveOutClose(Device *h)
{
    printf("[winmm] waveOutClose handle=%ld\n", handle_of(h));
    fflush(stdout);
    free(h);
    return 0;
}
