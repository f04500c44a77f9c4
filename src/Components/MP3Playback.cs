/*
 * Grasshopper component that starts or stops MP3 playback through a CoreAudioPlayer owned by the
 * component instance. The player is created once in the constructor and shared by every solve.
 * Each solve calls Play when the toggle is true and Stop when it is false, then reports Playing,
 * Error or Stopped. RemovedFromDocument disposes the player when the component leaves the canvas.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace GhostBat.Components
{
  public class MP3Playback : GH_Component
  {
    /// <summary>
    /// The player lives as long as the component, so a Stop issued in a later solve reaches the
    /// same player that an earlier Play started.
    /// </summary>
    private CoreAudioPlayer _audioPlayer;

    public MP3Playback() : base("MP3 Playback", "MP3Play", "Plays an MP3 file using CoreAudio (AVFoundation)", "GhostBat", "Audio")
    {
      _audioPlayer = new CoreAudioPlayer();
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("MP3 Path", "P", "Path to the MP3 file", GH_ParamAccess.item);
      pManager.AddBooleanParameter("Play", "Pl", "Play or stop the audio", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Status", "S", "Playback status", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string mp3Path = string.Empty;
      bool play = false;

      if (!DA.GetData(0, ref mp3Path)) return;
      if (!DA.GetData(1, ref play)) return;

      // The path is checked before both branches, so even a stop request needs a path to an
      // existing file.
      if (!File.Exists(mp3Path))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The specified MP3 file does not exist.");
        return;
      }

      if (play)
      {
        // Only Play is guarded. A failure there becomes an error message and the Error status
        // instead of an exception reaching Grasshopper.
        try
        {
          // Start playback
          _audioPlayer.Play(mp3Path);
          DA.SetData(0, "Playing");
        }
        catch (Exception ex)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error playing MP3 file: {ex.Message}");
          DA.SetData(0, "Error");
        }
      }
      else
      {
        // Stop playback
        _audioPlayer.Stop();
        DA.SetData(0, "Stopped");
      }
    }

    // Cleanup when the component is removed from the canvas
    public override void RemovedFromDocument(GH_Document document)
    {
      base.RemovedFromDocument(document);
      // The player is disposed after the base removal runs; it is created only in the constructor.
      _audioPlayer.Dispose();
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
            return null; // Fallback if icon is missing
          }
        }
      }
    }

    /// <summary>
    /// Grasshopper matches saved definitions to this component by this value, so it must stay
    /// fixed.
    /// </summary>
    public override Guid ComponentGuid => new Guid("A12F4E7D-8D54-4FA9-9CF4-6D7AA2A5F1B9");
  }
}
