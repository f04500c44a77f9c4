using System;
using System.Collections.Generic;
using System.IO;

namespace GhostBat.Helpers
{
public static class PCMParserHelper
{ 
	public static PCMRawData ParsePCMFromWav(string filePath)
	{
		using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
		{
			// Read the WAV header and check the format
			if (new string(reader.ReadChars(4)) != "RIFF")
				throw new Exception("Invalid WAV file format.");

			reader.ReadInt32(); // Chunk size
			if (new string(reader.ReadChars(4)) != "WAVE")
				throw new Exception("Invalid WAV file format.");
			if (new string(reader.ReadChars(4)) != "fmt ")
				throw new Exception("Invalid WAV file format.");

			int subChunk1Size = reader.ReadInt32(); // Usually 16 for PCM
			short audioFormat = reader.ReadInt16();
			int numChannels = reader.ReadInt16();
			int sampleRate = reader.ReadInt32();
			reader.ReadInt32(); // Byte rate
			reader.ReadInt16(); // Block align
			int bitDepth = reader.ReadInt16(); // Bits per sample
			// Skips any fmt bytes beyond the 16 already read. For a 16-byte subchunk this moves
			// zero bytes.
			reader.BaseStream.Position += subChunk1Size - 16; // Skip the rest of a longer fmt subchunk

			// Locate the 'data' chunk
			string dataChunkHeader = "";
			int subChunk2Size = 0;
			// Walks the chunks until "data", skipping every other chunk by its declared size.
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				dataChunkHeader = new string(reader.ReadChars(4));
				subChunk2Size = reader.ReadInt32();
				if (dataChunkHeader == "data")
					break;
				else
					reader.BaseStream.Position += subChunk2Size; // Skip non-audio chunks
			}

			if (dataChunkHeader != "data")
				throw new Exception("No data chunk found in WAV file.");

			// Read PCM Data
			byte[] data = reader.ReadBytes(subChunk2Size);

			// Parse PCM Data
			PCMRawData pcmRaw = new PCMRawData(sampleRate, numChannels, bitDepth, new List<double>());
			int bytesPerSample = bitDepth / 8;

			// All channels go into one interleaved list. For stereo that is L0, R0, L1, R1, …
			for (int i = 0; i < data.Length; i += bytesPerSample * numChannels)
			{
				for (int channel = 0; channel < numChannels; channel++)
				{
					int sampleIndex = i + channel * bytesPerSample;
					double sample = ConvertSample(data, sampleIndex, bytesPerSample, audioFormat);
					pcmRaw.Samples.Add(sample);
				}
			}

			return pcmRaw;

		}
	}

	private static double ConvertSample(byte[] data, int startIndex, int bytesPerSample, short audioFormat)
	{
		switch (bytesPerSample)
		{
			case 1: // 8-bit signed PCM
				// Subtracting 128 centres the byte on zero: 0 → -1.0, 128 → 0, 255 → about 0.992.
				return (data[startIndex] - 128) / 128.0;
			case 2: // 16-bit signed PCM
				return BitConverter.ToInt16(data, startIndex) / 32768.0;
			case 3: // 24-bit signed PCM
				int value24 = BitConverter.ToInt32(new byte[] { data[startIndex], data[startIndex + 1], data[startIndex + 2], 0 }, 0);
				// Example: bytes FF FF FF become 0x00FFFFFF. The shifts turn that into -1, giving
				// -1/8388608.
				return ((value24 << 8) >> 8) / 8388608.0; // sign-extend the top byte
			case 4: // 32-bit signed PCM, or IEEE float (format 3)
				// Format code 3 values are already floats and are returned unscaled.
				if (audioFormat == 3)
					return BitConverter.ToSingle(data, startIndex);
				return BitConverter.ToInt32(data, startIndex) / 2147483648.0;
			default:
				throw new Exception("Unsupported bit depth.");
		}
	}
}
}
