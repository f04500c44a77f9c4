using System;
using System.Collections.Generic;
using NAudio.Wave;

namespace GhostBat.Helpers
{
    public static class CoreAudioInteropHelper
    {
        /// <summary>
        /// Extracts and processes audio samples from the given file using NAudio.
        /// </summary>
        public static AudioSamples ExtractSamples(string filePath, double startTime, double endTime)
        {
            // Every call goes through the NAudio reader.
            return ExtractSamplesWindows(filePath, startTime, endTime);
        }

        private static AudioSamples ExtractSamplesWindows(string filePath, double startTime, double endTime)
        {
            var leftChannelSamples = new List<float>();
            var rightChannelSamples = new List<float>();

            // Open the audio file
            using (var audioFile = new AudioFileReader(filePath))
{
    int sampleRate = audioFile.WaveFormat.SampleRate;
    int channels = audioFile.WaveFormat.Channels;

    // Seconds become frame indices by truncation. Example: 1.5 s at 44100 Hz gives frame 66150. An
    // endTime of -1 means read to the end of the file.
    int startSample = (int)(startTime * sampleRate);
    int endSample = endTime == -1 ? int.MaxValue : (int)(endTime * sampleRate);

    // Use a dynamic buffer to handle partial reads
    const int bufferSize = 1024; // Number of floats to process at a time
    float[] buffer = new float[bufferSize];
    int readCount;
    int currentSample = 0;

    // AudioFileReader returns interleaved floats, so each read yields up to 1024 values across all
    // channels.
    while ((readCount = audioFile.Read(buffer, 0, buffer.Length)) > 0)
    {
        for (int i = 0; i < readCount; i++)
        {
            // currentSample counts frames, not floats, because the loop skips the remaining
            // channels of each frame.
            if (currentSample >= startSample && currentSample < endSample)
            {
                leftChannelSamples.Add(buffer[i]);

                // Process right channel if stereo
                if (channels > 1 && i + 1 < readCount)
                {
                    rightChannelSamples.Add(buffer[i + 1]);
                }
            }

            currentSample++;
            // This breaks only the inner loop. Later reads still run, but they add nothing because
            // currentSample is already at or past endSample.
            if (currentSample >= endSample)
                break;

            i += channels - 1; // Skip interleaved samples
        }
    }

    // Process the extracted samples, which already cover only the requested segment
    return ProcessSampleExtraction(leftChannelSamples.ToArray(), rightChannelSamples.ToArray(), 0, -1, sampleRate);
}
		}

		/// <summary>
		/// Processes and cleans the extracted samples.
		/// </summary>
		private static AudioSamples ProcessSampleExtraction(float[] leftSamples, float[] rightSamples, double startTime, double endTime, int sampleRate)
		{
			// Called with start 0 and end -1, this passes the whole arrays through. The clamping
			// below keeps the indices within [0, totalSamples].
			int totalSamples = leftSamples.Length;
			int rightChannelCount = rightSamples.Length;

			// Calculate sample indices
			int startSample = (int)(startTime * sampleRate);
			int endSample = (int)(endTime == -1 ? totalSamples : endTime * sampleRate);

			// Clamp indices to valid range
			startSample = Math.Max(0, Math.Min(startSample, totalSamples - 1));
			// The end is forced at least one past the start. An empty input still yields length 0,
			// because the next line's min with totalSamples - startSample wins.
			endSample = Math.Max(startSample + 1, Math.Min(endSample, totalSamples));

			// Calculate segment length
			int segmentLength = Math.Min(endSample - startSample, totalSamples - startSample);

			// Create sample lists for left and right channels
			var leftChannel = new List<double>(segmentLength);
			var rightChannel = new List<double>(segmentLength);

			for (int i = startSample; i < startSample + segmentLength; i++)
			{
				leftChannel.Add(leftSamples[i]);
				// The right channel is padded with 0 up to the left channel's length, so a mono
				// file gives an all-zero right channel.
				rightChannel.Add(i < rightChannelCount ? rightSamples[i] : 0.0f);
			}

			// Remove invalid samples
			leftChannel.RemoveAll(double.IsNaN);
			rightChannel.RemoveAll(double.IsNaN);

			return new AudioSamples
			{
				LeftChannel = leftChannel,
				RightChannel = rightChannel
			};
		}

		/// <summary>
		/// Represents audio sample data.
		/// </summary>
		public class AudioSamples
		{
			public List<double> LeftChannel { get; set; } = new List<double>();
			public List<double> RightChannel { get; set; } = new List<double>();
		}

		public enum AudioFormatType : int
		{
			LinearPCM = 0x6C70636D, 
			AC3 = 0x61632D33     
		}

		/// <summary>
		/// Bit flags meant to be combined with bitwise OR.
		/// </summary>
		public enum AudioFormatFlags : int
		{
			LinearPCMIsFloat = 1 << 0,
			LinearPCMIsBigEndian = 1 << 1,
			LinearPCMIsSignedInteger = 1 << 2,
			LinearPCMIsPacked = 1 << 3,
			LinearPCMIsAlignedHigh = 1 << 4,
			LinearPCMIsNonInterleaved = 1 << 5,
			LinearPCMIsNonMixable = 1 << 6,
			FlagsAreAllClear = 1 << 7
		}

		public struct AudioStreamBasicDescription
		{
			public double SampleRate;
			public AudioFormatType FormatID;
			public AudioFormatFlags FormatFlags;
			public uint BytesPerPacket;
			public uint FramesPerPacket;
			public uint BytesPerFrame;
			public uint ChannelsPerFrame;
			public uint BitsPerChannel;
		}
	}
}
