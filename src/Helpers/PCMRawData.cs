/*
 * Holds decoded sample values together with the sample rate, channel count and bit depth they came
 * from. PCMParserHelper fills Samples frame by frame, so stereo values alternate left and right.
 */
using System.Collections.Generic;

namespace GhostBat.Helpers
{
    public class PCMRawData
    {
        public List<double> Samples { get; set; } = new List<double>();
        public int SampleRate { get; set; }
        public int NumChannels { get; set; }
        public int BitDepth { get; set; }

        public PCMRawData(int sampleRate, int numChannels, int bitDepth, List<double> samples)
        {
            SampleRate = sampleRate;
            NumChannels = numChannels;
            BitDepth = bitDepth;
            // A null list is replaced with an empty one, so a new instance never starts with null
            // Samples.
            Samples = samples ?? new List<double>();
        }

        public override string ToString()
        {
            return $"PCM Data - {SampleRate}Hz, {NumChannels} Channels, {BitDepth}-bit, {Samples.Count} Samples";
        }
    }
}
