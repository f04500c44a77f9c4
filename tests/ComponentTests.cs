/*
 * Runs each sample-driven component through Host.Solve on tiny hand-made inputs and checks exact
 * output numbers, then the warnings and errors each gives for empty or invalid input. Inputs left
 * out of a Solve call stay empty on the component; the average and radial cases show what the
 * components do then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GhostBat.Components;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static GhostBat.Tests.Host;

namespace GhostBat.Tests
{
    public class ComponentTests
    {
        static double[] Z(GeometryBase geometry) => geometry.Points.Select(p => p.Z).ToArray();

        [Fact]
        public void ChannelCombinerCombinesAndLoopsTheShorterChannel()
        {
            // Without looping, the result stops at the shorter channel: 1+10 and 2+20.
            var add = Solve(new ChannelCombiner(), new List<double> { 1, 2, 3, 4 }, new List<double> { 10, 20 }, "Add", false);
            Assert.Equal(new[] { 11.0, 22.0 }, add.Output<double>(0));

            // Looped, the two-sample channel repeats to length four, and each max is the repeated
            // 10 or 20.
            var looped = Solve(new ChannelCombiner(), new List<double> { 1, 2, 3, 4 }, new List<double> { 10, 20 }, "Max", true);
            Assert.Equal(new[] { 10.0, 20.0, 10.0, 20.0 }, looped.Output<double>(0));

            // With operation and looping unset, the result is the mean of each pair.
            var average = Solve(new ChannelCombiner(), new List<double> { 1, 3 }, new List<double> { 3, 5 });
            Assert.Equal(new[] { 2.0, 4.0 }, average.Output<double>(0));
        }

        [Fact]
        public void FrequencySpectrumGivesBandMagnitudesAsCurveAndSurface()
        {
            // 16 samples of a sine of period 4: all its energy is in FFT bin 4 (magnitude 8 / sqrt(16) = 2),
            // which is in band 2 of 4 bands of 2 bins each, so that band's magnitude is 2 / 2 x scale 2 = 2.
            var samples = Enumerable.Range(0, 16).Select(n => Math.Sin(n * Math.PI / 2)).ToList();
            var component = Solve(new FrequencySpectrumToGeometry(), samples, 4, 2.0);

            var curve = component.Output<Curve>(0).Single();
            Assert.Equal(new[] { 0.0, 0, 2, 0 }, curve.Points.Select(p => Math.Round(p.Y, 6)));
            Assert.Equal(new[] { 0.0, 1, 2, 3 }, curve.Points.Select(p => p.X));

            var surface = component.Output<NurbsSurface>(1).Single();
            Assert.Equal(40, surface.Points.Count);
            // Band 2's magnitude of 2, scaled by sin(π/5), is the height of point 21 of the 40.
            Assert.Equal(2 * Math.Sin(Math.PI / 5), surface.Points[2 * 10 + 1].Z, 6);
        }

        [Fact]
        public void MeshAnimationLiftsVerticesBySamplesAndMovesOnEachSolution()
        {
            var component = Solve(new MeshAnimation(), new List<double> { 0.5, 1 }, Grid(1, 1), 2.0, 1.0);
            // Each vertex is lifted by a sample times 2, cycling through the two samples. On this
            // first solve, vertex 0 already takes the second sample.
            Assert.Equal(new[] { 2.0, 1, 2, 1 }, Z(component.Output<Mesh>(0).Single()));

            // Re-solving with unchanged inputs shifts the cycle by one sample, which swaps the
            // heights.
            component.ExpireSolution(true);
            Assert.Equal(new[] { 1.0, 2, 1, 2 }, Z(component.Output<Mesh>(0).Single()));
        }

        [Fact]
        public void ParametricAudioFieldRaisesEachCopyOnTheGridBySample()
        {
            var sphere = new Sphere(new Point3d(0, 0, 0), 1).ToBrep();
            var field = Solve(new ParametricAudioField(), new List<double> { 1, 2, 3 }, sphere, 2, 2.0).Output<Brep>(0);

            // The copies sit on a 2 x 2 grid of unit spacing centred on the origin, each raised by
            // twice a sample. Samples cycle, so the fourth copy reuses 1.
            Assert.Equal(new[] { "-0.5,-0.5,2", "-0.5,0.5,4", "0.5,-0.5,6", "0.5,0.5,2" }, field.Select(b => b.Points.Single().ToString()));
            Assert.Equal(new Point3d(0, 0, 0), sphere.Points.Single());
        }

        [Fact]
        public void SampleDrivenPatternMakesSpheresOnAGridOrCirclesOnARing()
        {
            var spheres = Solve(new SampleDrivenPattern(), new List<double> { 1, -2, 3 }, 0, 1.0, 2.0).Output<Brep>(0);
            // Three samples fill three of the four grid spots. Each centre's Z is its sample and
            // its radius is half the sample's magnitude, so -2 gives 1.
            Assert.Equal(new[] { "-1,-1,1", "-1,1,-2", "1,-1,3" }, spheres.Select(b => b.Points.Single().ToString()));
            Assert.Equal(new[] { 0.5, 1, 1.5 }, spheres.Select(b => b.Radius));

            var circles = Solve(new SampleDrivenPattern(), new List<double> { 1, 2 }, 1).Output<Curve>(0);
            // In the radial pattern, circle k sits at angle 2πk/n, at a distance equal to its
            // sample, with radius 0.2 times the sample. Sample 1 gives centre (1,0,0) and radius
            // 0.2.
            Assert.Equal(new Point3d(1.2, 0, 0), circles[0].Points[0]);
            Assert.Equal(new Point3d(1, 0.2, 0), circles[0].Points[1]);
            // Sample 2 lands at (-2,0,0) with radius 0.4; nine decimal places absorb the rounding
            // of cos π.
            Assert.Equal(-2.0, circles[1].Points[1].X, 9);
            Assert.Equal(0.4, circles[1].Points[1].Y, 9);
        }

        [Fact]
        public void ComponentsReportWhatTheyCannotWorkOn()
        {
            var combiner = Solve(new ChannelCombiner(), new List<double> { 1 }, new List<double> { 2 }, "Divide");
            Assert.StartsWith("Invalid operation: divide.", combiner.Error());
            Assert.Empty(combiner.Output<double>(0));

            var empty = new List<double>();
            foreach (var component in new GH_Component[]
            {
                Solve(new FrequencySpectrumToGeometry(), empty),
                Solve(new MeshAnimation(), empty, Grid(1, 1)),
                Solve(new ParametricAudioField(), empty, Grid(1, 1)),
                Solve(new SampleDrivenPattern(), empty),
            })
                Assert.Equal("Input samples are empty.", component.Warning());

            var pattern = Solve(new SampleDrivenPattern(), new List<double> { 1 }, 2);
            Assert.Equal("Invalid pattern type. Use 0 for Grid, 1 for Radial.", pattern.Warning());
            // An unknown pattern type is a warning, not an error, and yields no geometry.
            Assert.Empty(pattern.Output<GeometryBase>(0));
        }
    }
}
