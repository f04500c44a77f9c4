/*
 * Deforms a mesh by shifting each vertex along Z by a sample value, using a sample index that
 * moves forward on every solve. The time field is the only state kept between solves.
 * SolveInstance validates the inputs, adds the speed to time and passes it to DeformMesh, which
 * works on a copy of the input mesh. Because each solve starts again from the input mesh, offsets
 * never pile up; only the sample alignment advances.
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
  public class MeshAnimation : GH_Component
  {
    /// <summary>
    /// Starts at 0 and grows by the speed on every solve that passes validation. It is never reset,
    /// so the first output already uses a time equal to the speed.
    /// </summary>
    private double time;

    public MeshAnimation()
      : base("Mesh Animation", "MeshAnim", "Animates a mesh based on audio sample values over time", "GhostBat", "Audio") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("Samples", "S", "Audio sample values", GH_ParamAccess.list);
      pManager.AddMeshParameter("Mesh", "M", "Base mesh to animate", GH_ParamAccess.item);
      pManager.AddNumberParameter("Amplitude Scale", "A", "Scale for deformation intensity", GH_ParamAccess.item, 1.0);
      pManager.AddNumberParameter("Animation Speed", "Sp", "Controls the speed of animation playback", GH_ParamAccess.item, 1.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Deformed Mesh", "D", "The animated mesh geometry", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<double> samples = new List<double>();
      Mesh mesh = null;
      double amplitudeScale = 1.0;
      double speed = 1.0;

      if (!DA.GetDataList(0, samples)) return;
      if (!DA.GetData(1, ref mesh)) return;
      if (!DA.GetData(2, ref amplitudeScale)) return;
      if (!DA.GetData(3, ref speed)) return;

      if (mesh == null || !mesh.IsValid)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input mesh is invalid.");
        return;
      }

      if (samples.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input samples are empty.");
        return;
      }

      if (amplitudeScale <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Amplitude scale must be greater than zero.");
        return;
      }

      if (speed <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Animation speed must be greater than zero.");
        return;
      }

      // Update time for animation
      time += speed;

      // Deform the mesh
      var deformedMesh = DeformMesh(mesh, samples, amplitudeScale, time);

      // Output the animated mesh
      DA.SetData(0, deformedMesh);
    }

    private Mesh DeformMesh(Mesh baseMesh, List<double> samples, double amplitudeScale, double time)
    {
      // Working on a duplicate leaves the input mesh untouched, so one solve's offsets are not
      // carried into the next.
      var deformedMesh = baseMesh.DuplicateMesh();

      if (deformedMesh == null || !deformedMesh.IsValid)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to duplicate the mesh.");
        // Returning null leaves the output empty for this solve, though time has already advanced.
        return null;
      }

      var vertices = deformedMesh.Vertices;
      int sampleCount = samples.Count;

      // Deform mesh vertices based on sample values and time
      for (int i = 0; i < vertices.Count; i++)
      {
        // The sum is wrapped by the sample count and then truncated. With 4 samples, time 1.5 and
        // vertex 3, (3 + 1.5) % 4 = 0.5, giving index 0. Neighbouring vertices read neighbouring
        // samples, and a fractional speed can leave an index unchanged between solves.
        int sampleIndex = (int)((i + time) % sampleCount); // Loop samples over time
        double offset = samples[sampleIndex] * amplitudeScale;

        // Manually modify the Z-coordinate
        Point3f vertex = vertices[i];
        // Positive samples raise the vertex and negative ones lower it. The offset is narrowed to
        // float to match the vertex type.
        vertex.Z += (float)offset;

        // Update the vertex in the mesh
        vertices.SetVertex(i, vertex);
      }

      // Recompute normals for updated mesh geometry
      deformedMesh.Normals.ComputeNormals();
      return deformedMesh;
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
    /// Grasshopper matches saved definitions to this component by this value, so it must not
    /// change.
    /// </summary>
    public override Guid ComponentGuid => new Guid("7D5F78C2-F4DB-4C43-91D6-AE7F232D7A31"); // Unique GUID
  }
}
