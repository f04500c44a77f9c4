using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
namespace GhostBat.Helpers
{

    public static class MP3ParserHelper
    {
        /// <summary>
        /// Validates that the specified file is a valid MP3 file.
        /// </summary>
        /// <param name="filePath">The MP3 file path.</param>
        /// <returns>True if valid; otherwise, false.</returns>
        public static bool ValidateMP3(string filePath)
        {
            if (!File.Exists(filePath))
                return false;

            try
            {
                // Any exception while opening counts as "not a valid MP3".
                using (var mp3 = new Mp3FileReader(filePath))
                {
                    return mp3.Mp3WaveFormat != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses an MP3 file and returns its raw audio data.
        /// </summary>
        /// <param name="filePath">The MP3 file path.</param>
        /// <returns>MP3File containing audio data and metadata.</returns>
        public static MP3File ParseMP3File(string filePath)
        {
            // The file is opened twice, once to validate it and once to decode it.
            if (!ValidateMP3(filePath))
                throw new Exception("Invalid MP3 file.");

            var mp3File = new MP3File();

            using (var mp3 = new Mp3FileReader(filePath))
            using (var pcmStream = WaveFormatConversionStream.CreatePcmStream(mp3))
            {
                mp3File.SampleRate = pcmStream.WaveFormat.SampleRate;
                mp3File.NumChannels = pcmStream.WaveFormat.Channels;
                // Bytes per second times 8 gives bits per second. Example: 16000 B/s gives 128000.
                mp3File.BitRate = mp3.Mp3WaveFormat.AverageBytesPerSecond * 8;

                byte[] buffer = new byte[pcmStream.WaveFormat.BlockAlign * 1024];
                int bytesRead;

                while ((bytesRead = pcmStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Reads the PCM stream as 16-bit values, two bytes per sample, scaled by 32768
                    // to [-1, 1). Example: -32768 maps to -1.0.
                    for (int i = 0; i < bytesRead; i += sizeof(short))
                    {
                        float sample = BitConverter.ToInt16(buffer, i) / 32768.0f;
                        if (mp3File.NumChannels == 1)
                        {
                            mp3File.LeftChannel.Add(sample);
                        }
                        else
                        {
                            // In 16-bit stereo each frame is 4 bytes, so offsets divisible by 4
                            // are left samples and the other even offsets are right samples.
                            if (i % 4 == 0)
                                mp3File.LeftChannel.Add(sample);
                            else
                                mp3File.RightChannel.Add(sample);
                        }
                    }
                }
            }

            return mp3File;
        }

        /// <summary>
        /// Represents an MP3 file's audio data and metadata.
        /// </summary>
        public class MP3File
        {
            public int SampleRate { get; set; }
            public int BitRate { get; set; }
            public int NumChannels { get; set; }
            public List<float> LeftChannel { get; set; } = new List<float>();
            public List<float> RightChannel { get; set; } = new List<float>();
        }
    }
}
