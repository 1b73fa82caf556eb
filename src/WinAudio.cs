/*
 * Loads grouped 16-bit wav clips from a folder and plays them through winmm on seven playback
 * slots. Init must run first: it builds the channel array and fills the group table. Voice always
 * uses slot 0, and Sfx rotates over slots 1 to 6. Each play picks a random clip from the group and
 * scales its samples by the game's master and sfx volume times a gain. It then opens a device,
 * pins the buffer, and hands an unmanaged header to winmm. Stop on a slot releases the device,
 * header and pin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using RoR2;
using UnityEngine;

namespace OmniManMod
{
    // Plays the mod's own wav clips directly through winmm, outside the game's sound engine.
    internal static class WinAudio
    {
        /// <summary>
        /// WAVE_MAPPER asks winmm for the default output device, and MMSYSERR_NOERROR is its
        /// success code.
        /// </summary>
        const uint WAVE_MAPPER = 0xffffffff;
        const int MMSYSERR_NOERROR = 0;
        const int SfxChannels = 6;

        /// <summary>
        /// The packed layout matches winmm's WAVEFORMATEX; extraSize stays 0 for plain PCM.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct WaveFormat
        {
            public ushort formatTag, channels;
            public uint sampleRate, avgBytesPerSec;
            public ushort blockAlign, bitsPerSample, extraSize;
        }
        /// <summary>
        /// Mirrors WAVEHDR. Play copies it into unmanaged memory because winmm keeps using the
        /// header while it plays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct WaveHeader
        {
            public IntPtr data;
            public uint bufferLength, bytesRecorded;
            public IntPtr user;
            public uint flags, loops;
            public IntPtr next, reserved;
        }

        [DllImport("winmm.dll")] static extern int waveOutOpen(out IntPtr h, uint devId, ref WaveFormat fmt, IntPtr cb, IntPtr inst, uint flags);
        [DllImport("winmm.dll")] static extern int waveOutPrepareHeader(IntPtr h, IntPtr hdr, uint size);
        [DllImport("winmm.dll")] static extern int waveOutWrite(IntPtr h, IntPtr hdr, uint size);
        [DllImport("winmm.dll")] static extern int waveOutReset(IntPtr h);
        [DllImport("winmm.dll")] static extern int waveOutUnprepareHeader(IntPtr h, IntPtr hdr, uint size);
        [DllImport("winmm.dll")] static extern int waveOutClose(IntPtr h);

        class Clip { public byte[] pcm; public ushort channels, bits; public uint sampleRate; }
        /// <summary>
        /// Holds one playback slot: the open device, its unmanaged header, and the pin that keeps
        /// the sample buffer in place while it plays.
        /// </summary>
        class Channel
        {
            public IntPtr device, header;
            public GCHandle pin;
            public void Stop()
            {
                uint hdrSize = (uint)Marshal.SizeOf<WaveHeader>();
                // Reset comes before unprepare and close so playback halts and the buffer is
                // handed back. The header memory and the pin are freed only after the device lets
                // go.
                if (device != IntPtr.Zero) { waveOutReset(device); if (header != IntPtr.Zero) waveOutUnprepareHeader(device, header, hdrSize); waveOutClose(device); device = IntPtr.Zero; }
                if (header != IntPtr.Zero) { Marshal.FreeHGlobal(header); header = IntPtr.Zero; }
                if (pin.IsAllocated) pin.Free();
            }
        }

        static readonly Dictionary<string, List<Clip>> groups = new Dictionary<string, List<Clip>>();
        /// <summary>
        /// Index 0 is voice and 1–6 are sfx. Sfx picks indexes from nextSfx.
        /// </summary>
        static readonly Channel[] channels = new Channel[7];
        static readonly System.Random rng = new System.Random();

        internal static void Init(string dir)
        {
            // Channels are created even when the folder is missing, so later Play calls can index
            // them.
            for (int i = 0; i < channels.Length; i++) channels[i] = new Channel();
            if (!Directory.Exists(dir)) { OmniManPlugin.Log.LogWarning($"[OmniMan] audio dir missing: {dir}"); return; }
            int loaded = 0;
            foreach (string f in Directory.GetFiles(dir, "*.wav"))
            {
                try
                {
                    Clip c = Parse(File.ReadAllBytes(f));
                    if (c == null) continue;
                    string stem = Path.GetFileNameWithoutExtension(f);
                    // Example: vo_heavy_01 and vo_heavy_02 both join vo_heavy. A stem with no
                    // underscore makes Substring throw, and the catch logs and skips that file.
                    string group = stem.Substring(0, stem.LastIndexOf('_'));   // strip _NN
                    if (!groups.TryGetValue(group, out var list)) groups[group] = list = new List<Clip>();
                    list.Add(c);
                    loaded++;
                }
                catch (Exception e) { OmniManPlugin.Log.LogWarning($"[OmniMan] wav parse failed {f}: {e.Message}"); }
            }
            OmniManPlugin.Log.LogInfo($"[OmniMan] WinAudio loaded {loaded} clips in {groups.Count} groups");
        }

        // 16-bit PCM RIFF parser.
        static Clip Parse(byte[] b)
        {
            if (b.Length < 12 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F') return null;
            int o = 12;
            ushort format = 0;
            Clip c = new Clip();
            // Each chunk has a 4-byte id and a 4-byte size, and the last fmt and data chunks seen
            // win.
            while (o + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, o, 4);
                uint sz = BitConverter.ToUInt32(b, o + 4);
                int body = o + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(b, body);
                    c.channels = BitConverter.ToUInt16(b, body + 2);
                    c.sampleRate = BitConverter.ToUInt32(b, body + 4);
                    // Bits per sample sit at offset 14 of the fmt body, after block align.
                    c.bits = BitConverter.ToUInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    // A declared data size larger than the bytes left is cut to what the file
                    // holds.
                    int n = (int)Math.Min(sz, (uint)(b.Length - body));
                    c.pcm = new byte[n];
                    Array.Copy(b, body, c.pcm, 0, n);
                }
                // Chunks pad to even length: sz 9 moves o forward by 8 + 9 + 1 = 18 bytes.
                o = body + (int)sz + (int)(sz & 1);
            }
            // Keeps only uncompressed PCM (format tag 1) at 16 bits that has a data chunk.
            return format != 1 || c.bits != 16 || c.pcm == null ? null : c;
        }

        static int nextSfx;
        /// <summary>
        /// A missing console or variable, an unparsable value or any exception returns fallback.
        /// </summary>
        static float ConVar(string name, float fallback)
        {
            try
            {
                RoR2.ConVar.BaseConVar b = RoR2.Console.instance?.FindConVar(name);
                if (b != null && float.TryParse(b.GetString(), out float v)) return v;
            }
            catch { }
            return fallback;
        }
        /// <summary>
        /// Both settings are percentages: master 80 and sfx 50 give 0.8 * 0.5 = 0.4, clamped to
        /// 0–1.
        /// </summary>
        static float Volume() => Mathf.Clamp01(ConVar("volume_master", 100f) / 100f * ConVar("volume_sfx", 100f) / 100f);

        internal static void Voice(string group, float gain = 1f) => Play(group, 0, gain);

        internal static void Sfx(string group, float gain = 1f)
        {
            // Cycles 1 to 6: from 6, 6 % 6 + 1 = 1, so slot 0 stays reserved for voice.
            nextSfx = nextSfx % SfxChannels + 1;
            Play(group, nextSfx, gain);
        }

        // Channel 0 carries voice; sfx rotate over the other six. A new clip stops whatever
        // was still playing on its channel.
        static void Play(string group, int chIndex, float gain)
        {
            if (!groups.TryGetValue(group, out var list) || list.Count == 0) return;
            Clip c = list[rng.Next(list.Count)];
            float v = Volume() * gain;
            // A near-silent play returns before Stop, so it does not cut off the clip already on
            // that slot.
            if (v <= 0.001f) return;

            Channel ch = channels[chIndex];
            ch.Stop();

            // Scaled samples go into a new array, and at full volume a clone is played, so the
            // cached clip bytes stay unchanged. Example: a sample of 20000 at v 0.4 becomes 8000.
            byte[] pcm = v < 0.999f ? new byte[c.pcm.Length] : (byte[])c.pcm.Clone();
            if (v < 0.999f)
                for (int i = 0; i + 1 < c.pcm.Length; i += 2)
                {
                    short s = (short)(BitConverter.ToInt16(c.pcm, i) * v);
                    pcm[i] = (byte)(s & 0xff);
                    pcm[i + 1] = (byte)(s >> 8 & 0xff);
                }

            // For example, stereo 16-bit at 44100 Hz gives blockAlign 4 and 176400 bytes per
            // second.
            var fmt = new WaveFormat
            {
                formatTag = 1, channels = c.channels, sampleRate = c.sampleRate,
                bitsPerSample = c.bits, blockAlign = (ushort)(c.channels * c.bits / 8),
                avgBytesPerSec = c.sampleRate * (uint)(c.channels * c.bits / 8),
            };
            // A device is opened per play with no callback; on failure the handle is cleared so
            // Stop skips it.
            if (waveOutOpen(out ch.device, WAVE_MAPPER, ref fmt, IntPtr.Zero, IntPtr.Zero, 0) != MMSYSERR_NOERROR)
            { ch.device = IntPtr.Zero; return; }

            // The pinned buffer and the header stay alive until this slot's next Stop.
            ch.pin = GCHandle.Alloc(pcm, GCHandleType.Pinned);
            var hdr = new WaveHeader { data = ch.pin.AddrOfPinnedObject(), bufferLength = (uint)pcm.Length };
            ch.header = Marshal.AllocHGlobal(Marshal.SizeOf<WaveHeader>());
            Marshal.StructureToPtr(hdr, ch.header, false);
            uint hsz = (uint)Marshal.SizeOf<WaveHeader>();
            // If prepare or write fails, Stop releases the device, header and pin at once.
            if (waveOutPrepareHeader(ch.device, ch.header, hsz) != MMSYSERR_NOERROR ||
                waveOutWrite(ch.device, ch.header, hsz) != MMSYSERR_NOERROR)
                ch.Stop();
        }
    }
}
