/*
 * Places copies of one geometry on a square grid in XY and lifts each copy in Z by an audio
 * sample. SolveInstance validates the inputs, then walks the grid row by row. For each cell it
 * picks a sample by wrapping the cell number around the sample list and translates a duplicate of
 * the base geometry. The copies are output as one flat list of fieldSize × fieldSize items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace GhostBat.Components
{
  public class ParametricAudioField : GH_Component
  {
    public ParametricAudioField()
      : base("Parametric Audio Field", "AudioField", "Creates a 3D field of objects modulated by audio sample values", "GhostBat", "Audio") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("Samples", "S", "Audio sample values", GH_ParamAccess.list);
      pManager.AddGeometryParameter("Base Geometry", "G", "The base geometry to modulate", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Field Dimensions", "D", "Number of objects along each axis (X, Y)", GH_ParamAccess.item, 10);
      pManager.AddNumberParameter("Amplitude Scale", "A", "Scale of the modulation effect", GH_ParamAccess.item, 1.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Audio Field", "F", "3D field of modulated objects", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<double> samples = new List<double>();
      GeometryBase baseGeometry = null;
      int fieldSize = 10;
      double amplitudeScale = 1.0;

      if (!DA.GetDataList(0, samples)) return;
      if (!DA.GetData(1, ref baseGeometry)) return;
      if (!DA.GetData(2, ref fieldSize)) return;
      if (!DA.GetData(3, ref amplitudeScale)) return;

      if (samples == null || samples.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input samples are empty.");
        return;
      }

      if (baseGeometry == null || !baseGeometry.IsValid)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Base geometry is null or invalid.");
        return;
      }

      if (fieldSize <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Field dimensions must be greater than zero.");
        return;
      }

      // Because the scale must be positive, only the sample's own sign decides whether a copy
      // moves up or down.
      if (amplitudeScale <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Amplitude scale must be greater than zero.");
        return;
      }

      var geometryList = new List<GeometryBase>();

      int sampleCount = samples.Count;
      // Centers the grid on the base geometry's own position. For fieldSize 4 the offset is 1.5,
      // so X and Y run -1.5, -0.5, 0.5, 1.5 in unit steps.
      double offset = (fieldSize - 1) / 2.0;

      for (int x = 0; x < fieldSize; x++)
      {
        for (int y = 0; y < fieldSize; y++)
        {
          // Calculate a sample index
          int sampleIndex = (x * fieldSize + y) % sampleCount;
          double sample = samples[sampleIndex] * amplitudeScale;

          // Create a transformation for the object
          double posX = x - offset;
          double posY = y - offset;
          double posZ = sample; // Z-offset from sample value

          // The translation is relative, so each copy keeps the base geometry's shape and
          // position, plus this offset.
          Transform transform = Transform.Translation(posX, posY, posZ);
          // Each cell gets its own duplicate; transforming the input directly would move the same
          // object again and again.
          var duplicate = baseGeometry.Duplicate();
          duplicate.Transform(transform);

          geometryList.Add(duplicate);
        }
      }

      DA.SetDataList(0, geometryList);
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
    public override Guid ComponentGuid => new Guid("5C9AAB87-4D6F-4F7A-B1F5-3F46C6E9C705");
  }
}
