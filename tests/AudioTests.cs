using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GhostBat.Components;
using GhostBat.Helpers;
using NAudio.Wave;
using Xunit;
using static GhostBat.Tests.Host;

namespace GhostBat.Tests
{
    public class AudioTests
    {
        // tests/data/tone.mp3: 0.5 s of stereo, a 440 Hz sine at 0.5 on the left and 880 Hz at 0.5 on the right.
        static readonly string Tone = Data("tone.mp3");

        // In 18000 samples well inside the tone (past the decoders' delay): 440 Hz crosses zero upward 180 times.
        static int UpwardZeroCrossings(List<double> samples) => Enumerable.Range(2001, 18000).Count(i => samples[i - 1] < 0 && samples[i] >= 0);

        /// <summary>Points the stand-in sound card at a new file, where it writes what it is given to play.</summary>
        static string Device()
        {
            var path = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("GHOSTBAT_WAVEOUT", path);
            return path;
        }

        /// <summary>The size of what the device was given, once it has stopped growing.</summary>
        static long PlayedWhenSettled(string device)
        {
            long size;
            do
            {
                size = new FileInfo(device).Length;
                Thread.Sleep(700);
            }
            while (new FileInfo(device).Length != size);
            return size;
        }

        static string WriteWav(double seconds)
        {
            var path = Path.Combine(Path.GetTempPath(), "ghostbat-sine.wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 1)))
                for (int i = 0; i < seconds * 44100; i++)
                    writer.WriteSample((float)Math.Sin(2 * Math.PI * 440 * i / 44100));
            return path;
        }

        [Fact]
        public void MP3SamplerGivesTheTonesOfBothChannels()
        {
            var sampler = Solve(new MP3Sampler(), Tone, false);
            var left = sampler.Output<double>(0);
            var right = sampler.Output<double>(1);
            Assert.InRange(left.Count, 22050, 26000);
            Assert.InRange(left.Max(), 0.45, 0.55);
            Assert.InRange(right.Max(), 0.45, 0.55);
            Assert.InRange(UpwardZeroCrossings(left), 175, 185);
            Assert.InRange(UpwardZeroCrossings(right), 355, 365);
            Assert.Equal(left.Zip(right, (l, r) => (l + r) / 2), sampler.Output<double>(2));

            var normalized = Solve(new MP3Sampler(), Tone, true);
            Assert.Equal(1.0, normalized.Output<double>(0).Max(Math.Abs));
            Assert.Equal(1.0, normalized.Output<double>(1).Max(Math.Abs));

            var missing = Solve(new MP3Sampler(), "missing.mp3");
            Assert.Equal("The specified file does not exist.", missing.Error());
        }

        [Fact]
        public void MP3PlaybackPlaysTheDecodedFileUntilStoppedOrRemoved()
        {
            var device = Device();
            var playback = Solve(new MP3Playback(), Tone, true);
            Assert.Equal("Playing", playback.Output<string>(0).Single());
            PlayedWhenSettled(device);
            var played = File.ReadAllBytes(device);
            var decoded = CoreAudioInteropHelper.ExtractSamples(Tone, 0, -1);
            for (int i = 0; i < decoded.LeftChannel.Count; i++)
            {
                Assert.Equal(decoded.LeftChannel[i], BitConverter.ToSingle(played, 8 * i));
                Assert.Equal(decoded.RightChannel[i], BitConverter.ToSingle(played, 8 * i + 4));
            }

            Assert.Equal("Stopped", Solve(playback, Tone, false).Output<string>(0).Single());

            device = Device();
            Solve(playback, Tone, true);
            while (new FileInfo(device).Length == 0)
                Thread.Sleep(10);
            playback.RemovedFromDocument(new Grasshopper.Kernel.GH_Document());
            Assert.InRange(PlayedWhenSettled(device), 1, played.Length - 1);

            Assert.Equal("The specified MP3 file does not exist.", Solve(new MP3Playback(), "missing.mp3", true).Error());
        }

        [Fact]
        public void PlaySegmentStopsByItselfAfterItsDuration()
        {
            var wav = WriteWav(3);
            var device = Device();
            new CoreAudioPlayer().PlaySegment(wav, 1, 0.2);
            Assert.InRange(PlayedWhenSettled(device), 1, 44100 * 4);
        }

        [Fact]
        public void ValidateMP3TellsAnMP3FromOtherFiles()
        {
            Assert.True(MP3ParserHelper.ValidateMP3(Tone));
            Assert.False(MP3ParserHelper.ValidateMP3(WriteWav(0.1)));
            Assert.False(MP3ParserHelper.ValidateMP3("missing.mp3"));
        }
    }
}
