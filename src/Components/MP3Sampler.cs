/*
 * Reads audio samples from an MP3 file for a chosen time span and outputs left, right and mono
 * lists. SolveInstance checks the path and hands the file and both times, unchanged, to
 * CoreAudioInteropHelper.ExtractSamples. It then optionally rescales each channel with
 * NormalizeSamples and averages the channels into mono. Normalization happens before mixing, so
 * the mono list is built from the already scaled values. Any exception during extraction or
 * processing becomes an error message, and no lists are set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using GhostBat.Helpers;

namespace GhostBat.Components
{
  public class MP3Sampler : GH_Component
  {
    public MP3Sampler()
        : base("MP3 Sampler", "MP3Samp", "Extracts audio samples from an MP3 file using Core Audio", "GhostBat", "Audio") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("File Path", "F", "Path to the MP3 file", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Normalize", "N", "Normalize sample values to range [-1, 1]", GH_ParamAccess.item, false);
      pManager.AddNumberParameter("Start Time", "ST", "Start time in seconds", GH_ParamAccess.item, 0.0);
      // -1 is the default end time and is passed on to the helper as given.
      pManager.AddNumberParameter("End Time", "E", "End time in seconds (-1 = to the end of the file)", GH_ParamAccess.item, -1);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddNumberParameter("Left Channel", "L", "Audio samples for the left channel", GH_ParamAccess.list);
      pManager.AddNumberParameter("Right Channel", "R", "Audio samples for the right channel", GH_ParamAccess.list);
      pManager.AddNumberParameter("Mono Channel", "M", "Combined mono audio samples", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string filePath = string.Empty;
      bool normalize = false;
      double startTime = 0.0;
      double endTime = -1;

      if (!DA.GetData(0, ref filePath)) return;
      if (!DA.GetData(1, ref normalize)) return;
      if (!DA.GetData(2, ref startTime)) return;
      if (!DA.GetData(3, ref endTime)) return;

      if (!File.Exists(filePath))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The specified file does not exist.");
        return;
      }

      List<double> leftChannel = new List<double>();
      List<double> rightChannel = new List<double>();
      List<double> monoChannel = new List<double>();

      try
      {
        // Call Core Audio to extract samples
        var audioData = CoreAudioInteropHelper.ExtractSamples(filePath, startTime, endTime);

        leftChannel = audioData.LeftChannel;
        // If the helper returns an empty right channel, rightChannel stays the empty list created
        // above, and the mono loop then treats the input as single-channel.
        if (audioData.RightChannel.Count > 0)
        {
          rightChannel = audioData.RightChannel; // Stereo MP3
        }

        // Normalize samples if needed
        if (normalize)
        {
          NormalizeSamples(leftChannel);
          // Each channel is scaled by its own peak, so after normalization the left and right
          // levels are no longer in their original ratio.
          NormalizeSamples(rightChannel);
        }

        // Combine left and right channels to create mono
        for (int i = 0; i < leftChannel.Count; i++)
        {
          // Where the right list is empty or shorter, the left sample stands in, so mono equals
          // left for single-channel files. Mono always has the left channel's length.
          double rightSample = rightChannel.Count > i ? rightChannel[i] : leftChannel[i];
          monoChannel.Add((leftChannel[i] + rightSample) / 2.0);
        }
      }
      catch (Exception ex)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error reading MP3 file: {ex.Message}");
        return;
      }

      // Output the sample lists
      DA.SetDataList(0, leftChannel);
      DA.SetDataList(1, rightChannel);
      DA.SetDataList(2, monoChannel);
    }

    /// <summary>
    /// Scales the list in place so its largest absolute value becomes 1; with a peak of 0.5, a
    /// sample of -0.25 becomes -0.5. NaN values are skipped when finding the peak and set to 0. If
    /// the peak is zero (all zeros, all NaN or an empty list), nothing changes and any NaN stays.
    /// </summary>
    private void NormalizeSamples(List<double> samples)
    {
      double maxAmplitude = 0.0;
      foreach (double sample in samples)
      {
        if (!double.IsNaN(sample) && Math.Abs(sample) > maxAmplitude)
        {
          maxAmplitude = Math.Abs(sample);
        }
      }

      if (maxAmplitude > 0)
      {
        for (int i = 0; i < samples.Count; i++)
        {
          samples[i] = !double.IsNaN(samples[i]) ? samples[i] / maxAmplitude : 0.0;
        }
      }
    }

    protected override Bitmap Icon
    {
      get
      {
        var assembly = Assembly.GetExecutingAssembly();
        using (Stream stream = assembly.GetManifestResourceStream("GhostBat.Properties.Resources.Icons.GhostBatIcon.png"))
        {
          if (stream != null)
          {
            return new Bitmap(stream);
          }
          else
          {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Icon not found. Ensure the icon is properly embedded.");
            // Unlike the other components, this one returns a blank 24 by 24 bitmap rather than
            // null when the resource is missing.
            return new Bitmap(24, 24); // Fallback in case of missing icon
          }
        }
      }
    }

    /// <summary>
    /// Grasshopper matches saved definitions to this component by this value, so it must stay
    /// fixed.
    /// </summary>
    public override Guid ComponentGuid => new Guid("B1234567-89AB-CDEF-0123-456789ABCDEF");
  }
}
