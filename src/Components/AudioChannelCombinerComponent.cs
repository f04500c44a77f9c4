/*
 * Takes two lists of numbers as audio channels and produces one list by applying a named operation
 * to each pair of samples at the same index. SolveInstance reads the four inputs, normalises and
 * checks the operation name, and can lengthen the shorter list by repeating it from its start.
 * CombineChannels then walks both lists up to the shorter length. MatchChannelLengths and
 * LoopChannelToLength change the input lists in place, so looping has to happen before combining.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace GhostBat.Components
{
    public class ChannelCombiner : GH_Component
    {
        public ChannelCombiner()
            : base("Channel Combiner", "ChanComb", "Combines two audio sample channels using specified operations", "GhostBat", "Audio")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Channel A", "A", "First channel of audio samples", GH_ParamAccess.list);
            pManager.AddNumberParameter("Channel B", "B", "Second channel of audio samples", GH_ParamAccess.list);
            // The operation name is lowercased in SolveInstance before it is checked, so "MAX",
            // "Max" and "max" are all accepted.
            pManager.AddTextParameter("Operation", "Op", "Combination operation: Average, Add, Multiply, Subtract, Max, Min", GH_ParamAccess.item, "Average");
            pManager.AddBooleanParameter("Loop Shorter", "L", "Loop shorter channel to match the longer channel", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Combined Samples", "C", "Resulting audio samples after combination", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var channelA = new List<double>();
            var channelB = new List<double>();
            string operation = "Average";
            bool loopShorter = false;

            if (!DA.GetDataList(0, channelA)) return;
            if (!DA.GetDataList(1, channelB)) return;
            if (!DA.GetData(2, ref operation)) return;
            if (!DA.GetData(3, ref loopShorter)) return;

            // Lowercasing here lets the switch in CombineChannels match lowercase labels only, so
            // the set below must use the same spellings as those cases.
            operation = operation.ToLowerInvariant();

            var validOperations = new HashSet<string> { "average", "add", "multiply", "subtract", "max", "min" };
            if (!validOperations.Contains(operation))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid operation: {operation}. Valid options are Average, Add, Multiply, Subtract, Max, Min.");
                return;
            }

            // Without looping, the output is cut to the shorter channel: A with 5 samples and B
            // with 3 gives 3 combined samples.
            if (loopShorter)
            {
                MatchChannelLengths(channelA, channelB);
            }

            var combined = CombineChannels(channelA, channelB, operation);
            DA.SetDataList(0, combined);
        }

        /// <summary>
        /// Only the shorter list grows, and lists of equal length are left untouched.
        /// </summary>
        private void MatchChannelLengths(List<double> channelA, List<double> channelB)
        {
            if (channelA.Count < channelB.Count)
            {
                LoopChannelToLength(channelA, channelB.Count);
            }
            else if (channelB.Count < channelA.Count)
            {
                LoopChannelToLength(channelB, channelA.Count);
            }
        }

        private void LoopChannelToLength(List<double> channel, int targetLength)
        {
            // loopPoint keeps the original count, so every copy is taken from the original samples
            // at the front, which stay unchanged as the list grows. An empty channel cannot be
            // repeated and stays empty, which makes the combined output empty.
            int loopPoint = channel.Count;
            if (loopPoint == 0) return;

            // Example: [1,2] with target 7 gains [1,2], then [1,2], then [1] because only 1 sample
            // remains, giving [1,2,1,2,1,2,1].
            while (channel.Count < targetLength)
            {
                int remaining = targetLength - channel.Count;
                int samplesToLoop = Math.Min(loopPoint, remaining);
                channel.AddRange(channel.GetRange(0, samplesToLoop));
            }
        }

        private List<double> CombineChannels(List<double> channelA, List<double> channelB, string operation)
        {
            // Extra samples in the longer list are dropped.
            int length = Math.Min(channelA.Count, channelB.Count);
            var combined = new List<double>(length);

            for (int i = 0; i < length; i++)
            {
                double a = channelA[i];
                double b = channelB[i];
                double value;

                switch (operation)
                {
                    case "average":
                        value = (a + b) / 2.0;
                        break;
                    case "add":
                        value = a + b;
                        break;
                    case "multiply":
                        value = a * b;
                        break;
                    // Order matters here: the result is A minus B.
                    case "subtract":
                        value = a - b;
                        break;
                    case "max":
                        value = Math.Max(a, b);
                        break;
                    case "min":
                        value = Math.Min(a, b);
                        break;
                    default:
                        value = 0.0;
                        break;
                }

                combined.Add(value);
            }

            return combined;
        }

        public override Guid ComponentGuid => new Guid("92EFA862-5DAB-4B14-B8F8-88CC42DFEEB2");

        protected override Bitmap Icon
        {
            // The icon is read from the embedded resource on every access; if the resource is
            // missing, a warning is added to the component and null is returned.
            get
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var resourceName = "GhostBat.Properties.Resources.Icons.GhostBatIcon.png";

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        return new Bitmap(stream);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Icon not found. Ensure the icon is properly embedded.");
                        return null; // Return null to use the default Grasshopper icon
                    }
                }
            }
        }
    }
}
