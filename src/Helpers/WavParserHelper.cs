/*
 * Reads a WAV file from disk and returns its format fields and its first two channels as lists of
 * doubles scaled to about -1 to 1. ParseWavFile checks the RIFF, WAVE and fmt headers in order and
 * reads the format fields. It then walks the chunks until it finds data and passes each sample's
 * bytes to ConvertSample.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace GhostBat.Helpers
{

    public static class WavParserHelper
    {
        public static WavFile ParseWavFile(string filePath)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
            {
                // Check RIFF header
                if (new string(reader.ReadChars(4)) != "RIFF")
                    throw new Exception("Invalid WAV file format.");

                reader.ReadInt32(); // Chunk size
                if (new string(reader.ReadChars(4)) != "WAVE")
                    throw new Exception("Invalid WAV file format.");

                // Read fmt subchunk
                if (new string(reader.ReadChars(4)) != "fmt ")
                    throw new Exception("Invalid WAV file format.");

                int subChunk1Size = reader.ReadInt32(); // Subchunk1 size
                short audioFormat = reader.ReadInt16(); // Audio format: 1 PCM, 3 IEEE float
                int numChannels = reader.ReadInt16();
                int sampleRate = reader.ReadInt32();
                reader.ReadInt32(); // Byte rate
                reader.ReadInt16(); // Block align
                int bitDepth = reader.ReadInt16();
                // The fmt fields read above take 16 bytes. A larger fmt chunk, such as one of 18
                // bytes, has its 2 extra bytes skipped so the next read starts at a chunk header.
                reader.BaseStream.Position += subChunk1Size - 16; // Skip the rest of a longer fmt subchunk

                // Locate the 'data' chunk
                string dataChunkHeader = "";
                int subChunk2Size = 0;
                // Each chunk starts with a 4-character id and a 4-byte size, and chunks other than
                // data are skipped by their size. If the stream ends first, the header check below
                // throws.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    dataChunkHeader = new string(reader.ReadChars(4));
                    subChunk2Size = reader.ReadInt32();
                    if (dataChunkHeader == "data")
                        break;
                    else
                        reader.BaseStream.Position += subChunk2Size; // Skip other chunks
                }

                if (dataChunkHeader != "data")
                    throw new Exception("No data chunk found in WAV file.");

                // Read audio data
                byte[] data = reader.ReadBytes(subChunk2Size);

                WavFile wavFile = new WavFile
                {
                    SampleRate = sampleRate,
                    NumChannels = numChannels,
                    BitsPerSample = bitDepth // Make sure this is set early

                };

                // BitDepth and BitsPerSample carry the same value.
                wavFile.BitDepth = bitDepth;

                int bytesPerSample = bitDepth / 8;

                // Iterate and convert based on channels
                for (int i = 0; i < data.Length; i += bytesPerSample * numChannels)
                {
                    for (int channel = 0; channel < numChannels; channel++)
                    {
                        int sampleIndex = i + channel * bytesPerSample;
                        double sample = ConvertSample(data, sampleIndex, bytesPerSample, audioFormat);

                        // Channels past the second are read but discarded, and mono input leaves
                        // RightChannel empty.
                        if (channel == 0)
                            wavFile.LeftChannel.Add(sample);
                        else if (channel == 1)
                            wavFile.RightChannel.Add(sample);
                    }
                }

                return wavFile;
            }
        }

        private static double ConvertSample(byte[] data, int start, int bytesPerSample, short audioFormat)
        {
            // 8-bit WAV data is unsigned with 128 as silence: byte 0 gives -1.0 and 255 gives
            // about 0.992.
            if (bytesPerSample == 1)
                return (data[start] - 128) / 128.0;

            if (bytesPerSample == 2)
                return BitConverter.ToInt16(data, start) / 32768.0;

            // The three little-endian bytes are placed in the top 24 bits of an int, and the
            // arithmetic shift right by 8 keeps the sign. For example, bytes 00 00 80 become
            // -8388608, which divides to -1.0.
            if (bytesPerSample == 3)
                return ((data[start] << 8 | data[start + 1] << 16 | data[start + 2] << 24) >> 8) / 8388608.0;

            // Format 3 is IEEE float, whose values are already scaled and are returned unchanged.
            if (bytesPerSample == 4 && audioFormat == 3)
                return BitConverter.ToSingle(data, start);

            if (bytesPerSample == 4)
                return BitConverter.ToInt32(data, start) / 2147483648.0;

            // Any other width, such as 64-bit, ends here.
            throw new Exception("Unsupported bit depth.");
        }

        public class WavFile
        {
            public int SampleRate { get; set; }
            public int NumChannels { get; set; }
            public List<double> LeftChannel { get; set; } = new List<double>();
            public List<double> RightChannel { get; set; } = new List<double>();
            public int BitDepth { get; set; }
            public int BitsPerSample { get; set; }
        }
    }
}
