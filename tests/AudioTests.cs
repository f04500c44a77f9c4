/*
 * Checks the plugin's audio code against one reference decode:
 * CoreAudioInteropHelper.ExtractSamples of a short stereo MP3 is what MP3Sampler, MP3Playback, the
 * MP3 parser and AudioDecoder are compared with. Playback is checked by setting GHOSTBAT_WAVEOUT
 * to a fresh temp file before each play, then polling that file until its size stops changing. WAV
 * inputs are written on the fly through Host.WriteWav, so their exact sample values are known.
 */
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
            // GetTempFileName creates the file empty, so a length of 0 means nothing has been
            // played into it yet.
            var path = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("GHOSTBAT_WAVEOUT", path);
            return path;
        }

        /// <summary>The size of what the device was given, once it has stopped growing.</summary>
        static long PlayedWhenSettled(string device)
        {
            long size;
            // The loop ends when two reads 700 ms apart agree. A file that has not begun to grow
            // also counts as settled at its current size, and a pause in writing longer than 700
            // ms would end the wait early.
            do
            {
                size = new FileInfo(device).Length;
                Thread.Sleep(700);
            }
            while (new FileInfo(device).Length != size);
            return size;
        }

        /// <summary>A 16-bit WAV at 44100 Hz of a 440 Hz sine at full scale.</summary>
        static string WriteSineWav(double seconds) =>
            WriteWav("ghostbat-sine.wav", 44100, 1, Enumerable.Range(0, (int)(seconds * 44100)).Select(i => (short)(short.MaxValue * Sine(i))).ToArray());

        /// <summary>
        /// Sample n of a 440 Hz sine at 44100 Hz. One period is about 100.2 samples, so a segment's
        /// values can be predicted exactly.
        /// </summary>
        static double Sine(int sample) => Math.Sin(2 * Math.PI * 440 * sample / 44100);

        [Fact]
        public void MP3SamplerGivesTheTonesOfBothChannels()
        {
            // With the second input off, levels stay as decoded. With it on, as below, each
            // channel is scaled until its largest magnitude is exactly 1.
            var sampler = Solve(new MP3Sampler(), Tone, false);
            var left = sampler.Output<double>(0);
            var right = sampler.Output<double>(1);
            // Half a second at 44100 Hz is 22050 samples; the upper bound leaves room for the
            // padding an MP3 decode adds.
            Assert.InRange(left.Count, 22050, 26000);
            Assert.InRange(left.Max(), 0.45, 0.55);
            Assert.InRange(right.Max(), 0.45, 0.55);
            // 18000 samples last 0.408 s, so 440 Hz gives about 179.6 upward crossings, and 880 Hz
            // on the right gives twice that, about 359.
            Assert.InRange(UpwardZeroCrossings(left), 175, 185);
            Assert.InRange(UpwardZeroCrossings(right), 355, 365);
            Assert.Equal(left.Zip(right, (l, r) => (l + r) / 2), sampler.Output<double>(2));

            var normalized = Solve(new MP3Sampler(), Tone, true);
            // The check takes the Max of Math.Abs, so a negative peak of -1 would satisfy it as
            // well.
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
                // The device file holds only interleaved 32-bit floats from its first byte, 8
                // bytes per stereo frame: frame i's left sample is at byte 8i and its right at
                // 8i+4.
                Assert.Equal(decoded.LeftChannel[i], BitConverter.ToSingle(played, 8 * i));
                Assert.Equal(decoded.RightChannel[i], BitConverter.ToSingle(played, 8 * i + 4));
            }

            Assert.Equal("Stopped", Solve(playback, Tone, false).Output<string>(0).Single());

            device = Device();
            Solve(playback, Tone, true);
            // Waiting only until the first bytes arrive makes the removal below land mid-play.
            while (new FileInfo(device).Length == 0)
                Thread.Sleep(10);
            playback.RemovedFromDocument(new Grasshopper.Kernel.GH_Document());
            // At least one byte but less than the full play shows that removing the component cut
            // playback short.
            Assert.InRange(PlayedWhenSettled(device), 1, played.Length - 1);

            Assert.Equal("The specified MP3 file does not exist.", Solve(new MP3Playback(), "missing.mp3", true).Error());
        }

        [Fact]
        public void PlaySegmentStopsByItselfAfterItsDuration()
        {
            var wav = WriteSineWav(3);
            var device = Device();
            // The segment must end on its own after its 0.2 s. At 4 bytes per mono float sample,
            // 44100*4 bytes is one second of output, so a smaller file shows it did not run on to
            // the end.
            new CoreAudioPlayer().PlaySegment(wav, 1, 0.2);
            Assert.InRange(PlayedWhenSettled(device), 1, 44100 * 4);

            // Played again before the segment's time is up: the whole file plays, the old timer stops nothing.
            device = Device();
            var player = new CoreAudioPlayer();
            player.PlaySegment(wav, 1, 0.2);
            player.Play(wav);
            // The lower bound, 3 × 44100 × 4 = 529200 bytes, is the entire file.
            Assert.InRange(PlayedWhenSettled(device), 44100 * 4 * 3, 44100 * 4 * 4);
        }

        [Fact]
        public void AudioTimeSegmentGivesTheSamplesOfAFractionalSpan()
        {
            var wav = WriteSineWav(1);
            // Start and end are fractions of the length: 0.25 and 0.75 of 44100 samples are
            // samples 11025 to 33075, 22050 in all.
            var segment = Solve(new AudioTimeSegment(), wav, 0.25, 0.75);
            var left = segment.Output<double>(0);
            Assert.Equal(22050, left.Count);
            // left[3] is file sample 11028; three decimal places absorb 16-bit rounding.
            Assert.Equal(Sine(11025 + 3), left[3], 3);
            Assert.Equal(22050, segment.Output<double>(1).Count);

            Assert.Equal("End time must be greater than start time.", Solve(new AudioTimeSegment(), wav, 0.5, 0.5).Error());
        }

        [Fact]
        public void ParseMP3FileGivesBothChannelsOfTheStereoFile()
        {
            var mp3 = MP3ParserHelper.ParseMP3File(Tone);
            var decoded = CoreAudioInteropHelper.ExtractSamples(Tone, 0, -1);
            Assert.Equal((44100, 2), (mp3.SampleRate, mp3.NumChannels));
            Assert.Equal(decoded.LeftChannel, mp3.LeftChannel.Select(s => (double)s));
            Assert.Equal(decoded.RightChannel, mp3.RightChannel.Select(s => (double)s));
        }

        [Fact]
        public void WavAndPcmParsersReadTheWavFile()
        {
            // The interleaved frames are (16384, -8192) and (8192, -16384). Divided by 32768, they
            // give 0.5, -0.25, 0.25 and -0.5.
            var path = WriteWav("ghostbat-stereo.wav", 22050, 2, 16384, -8192, 8192, -16384);
            // With a read handle already open, each parser must open the file for reading only and
            // let other readers share it.
            using (File.OpenRead(path)) // the file is open in another program too
            {
                var wav = WavParserHelper.ParseWavFile(path);
                Assert.Equal((22050, 2, 16), (wav.SampleRate, wav.NumChannels, wav.BitDepth));
                Assert.Equal(new[] { 0.5, 0.25 }, wav.LeftChannel);
                Assert.Equal(new[] { -0.25, -0.5 }, wav.RightChannel);

                var pcm = PCMParserHelper.ParsePCMFromWav(path);
                Assert.Equal((22050, 2, 16), (pcm.SampleRate, pcm.NumChannels, pcm.BitDepth));
                Assert.Equal(new[] { 0.5, -0.25, 0.25, -0.5 }, pcm.Samples);
            }

            // The same four values are written as 24-bit integers and as 32-bit floats. Both must
            // come back scaled to the range -1 to 1, with rounding to six places absorbing
            // conversion error.
            foreach (var format in new[] { new WaveFormat(22050, 24, 2), WaveFormat.CreateIeeeFloatWaveFormat(22050, 2) })
            {
                using (var writer = new WaveFileWriter(path, format))
                    writer.WriteSamples(new[] { 0.5f, -0.25f, 0.25f, -0.5f }, 0, 4);
                var wav = WavParserHelper.ParseWavFile(path);
                Assert.Equal(new[] { 0.5, 0.25 }, wav.LeftChannel.Select(s => Math.Round(s, 6)));
                Assert.Equal(new[] { -0.25, -0.5 }, wav.RightChannel.Select(s => Math.Round(s, 6)));
                var pcm = PCMParserHelper.ParsePCMFromWav(path);
                Assert.Equal(new[] { 0.5, -0.25, 0.25, -0.5 }, pcm.Samples.Select(s => Math.Round(s, 6)));
            }
        }

        [Fact]
        public void DecodeAudioToWavWritesTheMP3sSamples()
        {
            var path = Path.Combine(Path.GetTempPath(), "ghostbat-decoded.wav");
            AudioDecoder.DecodeAudioToWav(Tone, path);
            var wav = WavParserHelper.ParseWavFile(path);
            var decoded = CoreAudioInteropHelper.ExtractSamples(Tone, 0, -1);
            Assert.Equal((44100, 2), (wav.SampleRate, wav.NumChannels));
            Assert.Equal(decoded.LeftChannel.Count, wav.LeftChannel.Count);
            for (int i = 0; i < wav.LeftChannel.Count; i++)
            {
                // Each sample stored in the WAV may differ from the reference decode by up to
                // 1/8192.
                Assert.Equal(decoded.LeftChannel[i], wav.LeftChannel[i], 1.0 / 8192);
                Assert.Equal(decoded.RightChannel[i], wav.RightChannel[i], 1.0 / 8192);
            }

            Assert.Throws<ArgumentException>(() => AudioDecoder.DecodeAudioToWav(Tone, ""));
        }

        [Fact]
        public void ValidateMP3TellsAnMP3FromOtherFiles()
        {
            Assert.True(MP3ParserHelper.ValidateMP3(Tone));
            Assert.False(MP3ParserHelper.ValidateMP3(WriteSineWav(0.1)));
            Assert.False(MP3ParserHelper.ValidateMP3("missing.mp3"));
        }
    }
}
