/*
 * Reads a file path and a start and end time in seconds, and outputs the samples in that time
 * range as separate left and right lists. The times are checked here, and the reading and slicing
 * are left to CoreAudioInteropHelper.ExtractSamples. Any exception it raises becomes an error
 * message on the component instead of stopping the solution.
 */
using Grasshopper.Kernel;
using System;
using GhostBat.Helpers;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace GhostBat.Components
{
    public class AudioTimeSegment : GH_Component
    {
        public AudioTimeSegment()
            : base("Audio Time Segment", "AudioSegment", "Extracts a time-based segment of an audio file", "GhostBat", "Audio")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "F", "Path to the audio file", GH_ParamAccess.item);
            pManager.AddNumberParameter("Start Time", "Start", "Start time in seconds", GH_ParamAccess.item);
            pManager.AddNumberParameter("End Time", "End", "End time in seconds", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Left Channel Samples", "L", "Audio samples for the left channel", GH_ParamAccess.list);
            pManager.AddNumberParameter("Right Channel Samples", "R", "Audio samples for the right channel", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = string.Empty;
            double startTime = 0, endTime = 0;

            if (!DA.GetData(0, ref filePath)) return;
            if (!DA.GetData(1, ref startTime)) return;
            if (!DA.GetData(2, ref endTime)) return;

            // Equal times are rejected too, so a zero-length range never reaches the helper.
            if (endTime <= startTime)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "End time must be greater than start time.");
                return;
            }

            try
            {
                // The helper multiplies each time by the file's sample rate to get sample indices,
                // so 1.5 s at 44100 Hz starts at index 66150. For a mono file, the right list is
                // filled with zeros.
                var samples = CoreAudioInteropHelper.ExtractSamples(filePath, startTime, endTime);
                DA.SetDataList(0, samples.LeftChannel);
                DA.SetDataList(1, samples.RightChannel);
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error extracting samples: {e.Message}");
            }
        }

        public override Guid ComponentGuid => new Guid("E7A4D5B8-0DFA-4C6F-BBB9-5FAD9A9076D8");

        protected override Bitmap Icon
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "GhostBat.Properties.Resources.Icons.GhostBatIcon.png";

                // As with the other components, a missing resource gives a warning and a null
                // icon.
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
