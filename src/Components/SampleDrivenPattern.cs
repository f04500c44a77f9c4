/*
 * Builds a list of geometry from audio samples in one of two layouts chosen by the pattern type.
 * SolveInstance validates the inputs and dispatches. Type 0 calls GenerateGridPattern, which
 * places one sphere per sample on a square grid, with height and size taken from the sample. Type
 * 1 calls GenerateRadialPattern, which rings small circles around the origin at distances set by
 * the samples. Any other value raises a warning and sets no output, and spacing is checked even
 * for the radial layout, which does not use it.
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
  public class SampleDrivenPattern : GH_Component
  {
    public SampleDrivenPattern()
      : base("Sample-Driven Pattern", "SamplePattern", "Generates patterns influenced by audio sample data", "GhostBat", "Audio") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("Samples", "S", "Audio sample values", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Pattern Type", "P", "Type of pattern: 0 = Grid, 1 = Radial", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("Amplitude Scale", "A", "Scale for amplitude influence", GH_ParamAccess.item, 1.0);
      pManager.AddNumberParameter("Spacing", "Sp", "Spacing between elements (for Grid pattern)", GH_ParamAccess.item, 1.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Pattern Geometry", "G", "Generated pattern geometry", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var samples = new List<double>();
      int patternType = 0;
      double amplitudeScale = 1.0;
      double spacing = 1.0;

      if (!DA.GetDataList(0, samples)) return;
      if (!DA.GetData(1, ref patternType)) return;
      if (!DA.GetData(2, ref amplitudeScale)) return;
      if (!DA.GetData(3, ref spacing)) return;

      if (samples == null || samples.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input samples are empty.");
        return;
      }

      if (spacing <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Spacing must be greater than zero.");
        return;
      }

      if (amplitudeScale <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Amplitude scale must be greater than zero.");
        return;
      }

      // Stays null only on the default branch, which returns before the output is set.
      List<GeometryBase> outputGeometry = null;

      switch (patternType)
      {
        case 0:
          outputGeometry = GenerateGridPattern(samples, amplitudeScale, spacing);
          break;
        case 1:
          outputGeometry = GenerateRadialPattern(samples, amplitudeScale);
          break;
        default:
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid pattern type. Use 0 for Grid, 1 for Radial.");
          return;
      }

      DA.SetDataList(0, outputGeometry);
    }

    private List<GeometryBase> GenerateGridPattern(List<double> samples, double amplitudeScale, double spacing)
    {
      var geometry = new List<GeometryBase>();
      int count = samples.Count;

      // The smallest square that holds every sample. For example, 10 samples give a 4 × 4 grid
      // with 16 slots, of which the last 6 stay empty.
      int gridSize = (int)Math.Ceiling(Math.Sqrt(count));
      // Centers the grid on the origin. For example, spacing 2 and gridSize 4 give an offset of 3
      // and coordinates -3, -1, 1, 3.
      double offset = (gridSize - 1) * spacing / 2.0;

      for (int i = 0; i < gridSize; i++)
      {
        for (int j = 0; j < gridSize; j++)
        {
          int index = i * gridSize + j;
          // break leaves only the inner loop, but every later row starts at a higher index, so
          // those rows stop at once too.
          if (index >= count) break;

          double amplitude = samples[index] * amplitudeScale;
          // The outer counter i drives X and the inner counter j drives Y, so samples fill the
          // grid along Y first.
          double x = i * spacing - offset;
          double y = j * spacing - offset;
          double z = amplitude;

          // Add a sphere for each sample
          var sphere = new Sphere(new Point3d(x, y, z), Math.Abs(amplitude) * 0.5);
          // The sphere's radius is half the absolute scaled amplitude and its center sits at the
          // signed amplitude. A negative sample therefore gives a sphere below the plane, the same
          // size as its positive counterpart.
          geometry.Add(sphere.ToBrep());
        }
      }

      return geometry;
    }

    private List<GeometryBase> GenerateRadialPattern(List<double> samples, double amplitudeScale)
    {
      var geometry = new List<GeometryBase>();
      int count = samples.Count;

      for (int i = 0; i < count; i++)
      {
        // Angles are spread evenly over a full turn; 4 samples sit at 0, 90, 180 and 270 degrees.
        double angle = 2 * Math.PI / count * i;
        // The absolute value keeps the distance from the origin non-negative, so a negative sample
        // stays on its own ray rather than crossing to the opposite side.
        double radius = Math.Abs(samples[i]) * amplitudeScale;

        // Placeholder geometry in a radial pattern
        var x = Math.Cos(angle) * radius;
        var y = Math.Sin(angle) * radius;

        // Each circle lies in the XY plane with a radius one fifth of its distance from the
        // origin, so louder samples give larger circles farther out.
        geometry.Add(new Circle(new Point3d(x, y, 0), radius * 0.2).ToNurbsCurve());
      }

      return geometry;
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
    public override Guid ComponentGuid => new Guid("3A91FBB3-1DBB-4203-9CB8-4AAE78DBA7E2");
  }
}
