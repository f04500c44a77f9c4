/*
 * Turns a list of audio samples into geometry that describes their spectrum. SolveInstance reads
 * and checks the inputs, then runs the data through a fixed chain. PerformFFT loads the leading
 * samples into a complex array and transforms it. CalculateMagnitudes keeps the lower half of the
 * bins as scaled magnitudes, and GroupIntoBands averages those bins into equal-width bands. The
 * two Generate methods then build an interpolated curve and a NURBS surface from the same band
 * values. No state is kept between solves, so each run recomputes everything from the inputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics;

namespace GhostBat.Components
{
  public class FrequencySpectrumToGeometry : GH_Component
  {
    public FrequencySpectrumToGeometry()
      : base("Frequency Spectrum to Geometry", "FreqGeom",
             "Creates geometry based on the frequency spectrum of audio samples",
             "GhostBat", "Audio") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("Samples", "S", "Audio sample values", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Bands", "B", "Number of frequency bands", GH_ParamAccess.item, 10);
      pManager.AddNumberParameter("Amplitude Scale", "A", "Scale for frequency response intensity", GH_ParamAccess.item, 1.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddCurveParameter("Spectrum Curves", "C", "Curves representing frequency magnitudes over time", GH_ParamAccess.list);
      pManager.AddSurfaceParameter("Spectrum Surface", "S", "Surface created from frequency data", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<double> samples = new List<double>();
      int bands = 10;
      double amplitudeScale = 1.0;

      if (!DA.GetDataList(0, samples)) return;
      if (!DA.GetData(1, ref bands)) return;
      if (!DA.GetData(2, ref amplitudeScale)) return;

      if (samples.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input samples are empty.");
        return;
      }

      if (bands <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Number of bands must be greater than zero.");
        return;
      }

      // Perform FFT
      int fftSize = Math.Min(samples.Count, 1024); // Use a manageable FFT size
      // Inputs longer than 1024 samples are cut to their first 1024. Shorter inputs use their own
      // length as the transform size, so the size need not be a power of two.
      var fftSamples = PerformFFT(samples, fftSize);

      // Calculate magnitudes
      var magnitudes = CalculateMagnitudes(fftSamples, amplitudeScale);

      // Group into bands
      var bandMagnitudes = GroupIntoBands(magnitudes, bands);

      // Generate curves and surfaces
      var spectrumCurves = GenerateSpectrumCurves(bandMagnitudes);
      var spectrumSurface = GenerateSpectrumSurface(bandMagnitudes);

      // Output
      DA.SetDataList(0, spectrumCurves);
      DA.SetData(1, spectrumSurface);
    }

    private Complex32[] PerformFFT(List<double> samples, int fftSize)
    {
      var fftSamples = new Complex32[fftSize];

      for (int i = 0; i < fftSize; i++)
      {
        fftSamples[i] = i < samples.Count
            ? new Complex32((float)samples[i], 0)
            : Complex32.Zero;
      }

      // Math.Net transforms the array in place with its default options, and the same array is
      // returned, now holding frequency bins.
      Fourier.Forward(fftSamples, FourierOptions.Default);
      return fftSamples;
    }

    private double[] CalculateMagnitudes(Complex32[] fftSamples, double scale)
    {
      // Only the first half of the bins is kept, because the input is real and the upper half
      // mirrors the lower. For 1024 samples this gives 512 magnitudes; for an odd count such as 7,
      // integer division keeps 3.
      var magnitudes = new double[fftSamples.Length / 2];

      for (int i = 0; i < magnitudes.Length; i++)
      {
        // Each value is the magnitude of a complex bin times the user scale. Nothing rejects a
        // negative scale, which would flip the sign of every value.
        magnitudes[i] = fftSamples[i].Magnitude * scale;
      }

      return magnitudes;
    }

    private List<double> GroupIntoBands(double[] magnitudes, int bands)
    {
      // Integer division drops leftover bins at the top. For example, 512 magnitudes in 10 bands
      // gives 51 bins per band, covering bins 0 to 509 and ignoring 510 and 511.
      int samplesPerBand = magnitudes.Length / bands;
      var bandMagnitudes = new List<double>();

      for (int i = 0; i < bands; i++)
      {
        double bandSum = 0;
        for (int j = 0; j < samplesPerBand; j++)
        {
          int index = i * samplesPerBand + j;
          if (index < magnitudes.Length)
          {
            bandSum += magnitudes[index];
          }
        }
        // Each band value is the mean of its own consecutive, non-overlapping bins, so band 0
        // holds the lowest frequencies.
        bandMagnitudes.Add(bandSum / samplesPerBand);
      }

      return bandMagnitudes;
    }

    private List<Curve> GenerateSpectrumCurves(List<double> bandMagnitudes)
    {
      var points = new List<Point3d>();

      for (int i = 0; i < bandMagnitudes.Count; i++)
      {
        // X is the band index and Y its averaged magnitude, so the curve lies in the XY plane with
        // one point per band.
        points.Add(new Point3d(i, bandMagnitudes[i], 0));
      }

      var curve = Curve.CreateInterpolatedCurve(points, 3); // Degree 3 for smooth curve
      // The curve passes through every band point and is wrapped in a one-item list to match the
      // list output.
      return new List<Curve> { curve };
    }

    private NurbsSurface GenerateSpectrumSurface(List<double> bandMagnitudes)
    {
      var points = new List<Point3d>();
      int columns = bandMagnitudes.Count;
      int rows = 10; // Number of time steps (arbitrary for visualization)

      for (int i = 0; i < columns; i++)
      {
        for (int j = 0; j < rows; j++)
        {
          // rows / 2 is integer division, so the angle step is π/5 and rows 0 to 9 trace one full
          // sine period. With magnitude 2, row 2 gets about 1.90, row 5 about 0 and row 7 about
          // -1.90.
          double height = bandMagnitudes[i] * Math.Sin(j * Math.PI / (rows / 2));
          // Points are added band by band, all ten rows of one band before the next. That order is
          // paired with the columns and rows counts passed below.
          points.Add(new Point3d(i, j, height));
        }
      }

      // Degree 3 in both directions, and open in both directions.
      return NurbsSurface.CreateThroughPoints(points, columns, rows, 3, 3, false, false);
    }

    protected override Bitmap Icon
    {
      get
      {
        // The icon is read from an embedded resource. When the resource is missing, the component
        // gets a warning and Grasshopper receives null.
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
    public override Guid ComponentGuid => new Guid("1A78F93E-8439-4C3D-9D7A-5F4F923BD8CE"); // Unique GUID
  }
}
