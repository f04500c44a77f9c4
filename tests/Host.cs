/*
 * Acts as the Grasshopper host for the tests. It puts data on a component's inputs, solves it,
 * reads outputs and runtime messages back, writes WAV fixtures, builds flat meshes and answers
 * file dialogs. Parallel runs are off for the assembly, as tests share a process-wide environment
 * variable, fixed temp file names and the open forms that SelectFile searches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using NAudio.Wave;
using Rhino.Geometry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GhostBat.Tests
{
    /// <summary>The host's part, as in example/: inputs on, solve, outputs and messages off.</summary>
    static class Host
    {
        /// <summary>
        /// The path is resolved against the test binary's folder, so the data folder must sit
        /// beside it.
        /// </summary>
        public static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        /// <summary>Writes a 16-bit WAV of the given interleaved samples in the temp folder.</summary>
        public static string WriteWav(string name, int sampleRate, int channels, params short[] samples)
        {
            // Fixed names in the temp folder mean each call overwrites the last file of that name.
            var path = Path.Combine(Path.GetTempPath(), name);
            using (var writer = new WaveFileWriter(path, new WaveFormat(sampleRate, 16, channels)))
                writer.WriteSamples(samples, 0, samples.Length);
            return path;
        }

        /// <summary>Puts each input on the component (null leaves it empty, a list is a list), solves, returns it.</summary>
        public static T Solve<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                var input = component.Params.Input[i];
                // Clearing first lets a reused component take new inputs. Inputs past the ones
                // given keep what they had, which the playback test relies on when it re-solves.
                input.ClearData();
                // A list or array goes on as many items. A string is not an IList, so it goes on
                // as one item.
                if (inputs[i] is IList list)
                    input.AddVolatileDataList(new GH_Path(0), list);
                else if (inputs[i] != null)
                    input.AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            component.ExpireSolution(true);
            return component;
        }

        /// <summary>A flat mesh of nx x ny unit quads at z=0, as Grasshopper's Mesh Plane gives.</summary>
        public static Mesh Grid(int nx, int ny)
        {
            var mesh = new Mesh();
            for (int y = 0; y <= ny; y++)
                for (int x = 0; x <= nx; x++)
                    mesh.Vertices.Add(x, y, 0);
            // Vertex (x, y) was added at index y*(nx+1)+x, and each face runs counterclockwise
            // from its lower-left corner. For 1 x 1, the face is 0, 1, 3, 2.
            for (int y = 0; y < ny; y++)
                for (int x = 0; x < nx; x++)
                    mesh.Faces.AddFace(y * (nx + 1) + x, y * (nx + 1) + x + 1, (y + 1) * (nx + 1) + x + 1, (y + 1) * (nx + 1) + x);
            return mesh;
        }

        /// <summary>
        /// AllData(true) skips nulls and ScriptVariable unwraps each item, so T must be the
        /// unwrapped type.
        /// </summary>
        public static List<T> Output<T>(this GH_Component component, int index) =>
            component.Params.Output[index].VolatileData.AllData(true).Select(goo => (T)goo.ScriptVariable()).ToList();

        /// <summary>
        /// An object with no messages gives an empty string, which Assert.Empty accepts.
        /// </summary>
        public static string Error(this GH_ActiveObject obj) => string.Join(" ", obj.RuntimeMessages(GH_RuntimeMessageLevel.Error));

        public static string Warning(this GH_ActiveObject obj) => string.Join(" ", obj.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

        /// <summary>Clicks the parameter's context menu item and answers the file dialog it opens with the path.</summary>
        public static void SelectFile(GH_ActiveObject parameter, string menuItem, string path)
        {
            bool answered = false;
            // A Windows Forms timer ticks on the UI thread, so it can run while the menu click
            // below is waiting on the dialog it opens.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The newest open form is taken as the dialog and its focused combo box as the
                // file name field. Until both exist, the tick does nothing.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault();
                var fileName = dialog == null ? null : Controls(dialog).OfType<ComboBox>().SingleOrDefault(box => box.Focused);
                if (fileName == null)
                    return;
                timer.Stop();
                fileName.Text = path;
                Controls(dialog).OfType<Button>().Single(button => button.Text == "Open").PerformClick();
                answered = true;
            };
            timer.Start();
            var menu = new ContextMenuStrip();
            parameter.AppendAdditionalMenuItems(menu);
            // The assertion below expects the dialog to have been answered by the time this click
            // returns.
            menu.Items.Cast<ToolStripItem>().Single(item => item.Text == menuItem).PerformClick();
            timer.Dispose();
            Assert.True(answered, "no file dialog opened");
        }

        private static IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
    }
}
