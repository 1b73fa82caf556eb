/*
 * Tests the WinAudio player against generated wav files by asserting on the text log that Init and
 * each playback write. InitLog writes the files to a temp folder and loads them once for all
 * tests. Play makes sure that load has happened, then captures only its own action's output.
 * Handle numbers parsed from waveOutOpen lines tie a later log to a channel opened earlier.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using OmniManMod.States;
using RoR2;
using UnityEngine;
using Xunit;

namespace OmniManMod.Tests;

public class AudioTests : GameTest
{
    /// <summary>A wav whose first sample is the peak; claim overrides the data chunk's stated size.</summary>
    static byte[] Wav(short peak, int samples, ushort bits = 16, int claim = -1, bool oddChunkFirst = false)
    {
        // Byte count is samples times bits over eight, so 300 sixteen-bit samples give 600 bytes;
        // the peak short fills the first two bytes either way.
        var data = new byte[samples * bits / 8];
        BitConverter.GetBytes(peak).CopyTo(data, 0);
        var w = new BinaryWriter(new MemoryStream());
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(0);
        w.Write(Encoding.ASCII.GetBytes("WAVE"));
        if (oddChunkFirst)
        {
            // The LIST chunk declares 3 bytes but writes 4, the extra zero being the pad RIFF
            // needs after an odd-sized chunk.
            w.Write(Encoding.ASCII.GetBytes("LIST"));
            w.Write(3);
            w.Write(new byte[] { 1, 2, 3, 0 });
        }
        w.Write(Encoding.ASCII.GetBytes("fmt "));
        w.Write(16);
        // Format tag 1 is PCM, with one channel at 22050 samples per second; byte rate and block
        // align follow from bits.
        w.Write((ushort)1);
        w.Write((ushort)1);
        w.Write(22050);
        w.Write(22050 * bits / 8);
        w.Write((ushort)(bits / 8));
        w.Write(bits);
        w.Write(Encoding.ASCII.GetBytes("data"));
        // A claim above the bytes written makes the chunk promise more than the file holds, as
        // cut_01 claims 1000 against 200.
        w.Write(claim < 0 ? data.Length : claim);
        w.Write(data);
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    /// <summary>
    /// Lazy runs Init once for whichever test reads it first; the junk, eight-bit and
    /// underscore-less files cover the rejection paths.
    /// </summary>
    static readonly Lazy<string> InitLog = new(() =>
    {
        string dir = Directory.CreateTempSubdirectory("audio").FullName;
        File.WriteAllBytes(Path.Combine(dir, "tone_a_01.wav"), Wav(10000, 300));
        File.WriteAllBytes(Path.Combine(dir, "tone_a_02.wav"), Wav(10000, 300));
        File.WriteAllBytes(Path.Combine(dir, "tone_b_01.wav"), Wav(10000, 500));
        File.WriteAllBytes(Path.Combine(dir, "nounderscore.wav"), Wav(10000, 300));
        File.WriteAllBytes(Path.Combine(dir, "eight_01.wav"), Wav(100, 300, bits: 8));
        File.WriteAllBytes(Path.Combine(dir, "junk_01.wav"), Encoding.ASCII.GetBytes("not a riff file"));
        File.WriteAllBytes(Path.Combine(dir, "cut_01.wav"), Wav(10000, 100, claim: 1000));
        File.WriteAllBytes(Path.Combine(dir, "padded_01.wav"), Wav(10000, 150, oddChunkFirst: true));
        return Output.Of(() => WinAudio.Init(dir));
    });

    static string Play(Action play)
    {
        // Reading the value first keeps Init's log out of the captured output.
        _ = InitLog.Value;
        return Output.Of(play);
    }

    static string[] Opened(string log) => Regex.Matches(log, @"waveOutOpen handle=(\d+)").Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void ClipsAreGroupedAndPlayedOnTheirChannels()
    {
        Assert.Contains("[OmniMan] WinAudio loaded 5 clips in 23 groups", InitLog.Value);
        Assert.Contains("wav parse failed", InitLog.Value);
        Assert.Contains("nounderscore.wav", InitLog.Value);
        Assert.Contains("[OmniMan] audio dir missing: /no/such/dir", Output.Of(() => WinAudio.Init("/no/such/dir")));
        // 300 sixteen-bit samples come back as 600 bytes, at full peak.
        Assert.Contains("bytes=600 peak=10000", Play(() => WinAudio.Voice("tone_a")));
        Assert.Contains("bytes=1000 peak=10000", Play(() => WinAudio.Voice("tone_b")));

        string first = Play(() => WinAudio.Voice("tone_a"));
        string sfx = Play(() => { for (int i = 0; i < 6; i++) WinAudio.Sfx("tone_a"); });
        string again = Play(() => WinAudio.Voice("tone_a"));
        // A second voice closes the handle the first voice opened.
        Assert.Contains($"waveOutClose handle={Opened(first)[0]}", again);
        Assert.Equal(6, Opened(sfx).Distinct().Count());
        // Six effects hold six handles; a seventh resets and closes the first one opened.
        string seventh = Play(() => WinAudio.Sfx("tone_a"));
        Assert.Contains($"waveOutReset handle={Opened(sfx)[0]}", seventh);
        Assert.Contains($"waveOutClose handle={Opened(sfx)[0]}", seventh);
    }

    [Fact]
    public void VolumeComesFromTheConvarsAndTheDistanceToTheLocalBody()
    {
        var console = new GameObject("Console").AddComponent<RoR2.Console>();
        console.conVars["volume_master"] = new RoR2.ConVar.BaseConVar("volume_master", "50");
        console.conVars["volume_sfx"] = new RoR2.ConVar.BaseConVar("volume_sfx", "80");
        // Master 50 and sfx 80 multiply to 0.4, so 10000 becomes 4000.
        Assert.Contains("peak=4000", Play(() => WinAudio.Sfx("tone_a")));
        console.conVars.Clear();
        Assert.Contains("peak=10000", Play(() => WinAudio.Sfx("tone_a")));
        UnityEngine.Object.Destroy(console.gameObject);

        CharacterBody local = Spawn(Vector3.zero);
        LocalUserManager.GetFirstLocalUser().cachedBody = local;
        var near = new GameObject("Near");
        near.transform.position = new Vector3(30f, 0f, 0f);
        var far = new GameObject("Far");
        far.transform.position = new Vector3(0f, 0f, 60f);
        // With convars cleared, the 0.4 at 30 units comes from distance alone; at 60 units nothing
        // opens.
        Assert.Contains("peak=4000", Play(() => Snd.Sfx(near, "tone_a")));
        Assert.DoesNotContain("waveOut", Play(() => Snd.Vo(far, "tone_a")));
        Assert.Contains("peak=10000", Play(() => Snd.Vo(local.gameObject, "tone_a")));
        LocalUserManager.GetFirstLocalUser().cachedBody = null;
        UnityEngine.Object.Destroy(near);
        UnityEngine.Object.Destroy(far);
    }

    [Fact]
    public void ParseTakesSixteenBitPcmSkipsPaddedChunksAndCutsShortData()
    {
        // cut holds 200 of its claimed 1000 bytes, and padded's 150 samples give 300 bytes past
        // the skipped LIST chunk.
        Assert.Contains("bytes=200 peak=10000", Play(() => WinAudio.Voice("cut")));
        Assert.Contains("bytes=300 peak=10000", Play(() => WinAudio.Voice("padded")));
        Assert.DoesNotContain("waveOut", Play(() => WinAudio.Voice("eight")));
        Assert.DoesNotContain("waveOut", Play(() => WinAudio.Voice("junk")));
    }
}
