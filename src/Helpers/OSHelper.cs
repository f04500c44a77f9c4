using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GhostBat.Helpers
{
    public static class OSHelper
    {
        public static bool IsMacOS() =>
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        public static bool IsWindows() =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// Opens a file selection dialog for specified file types.
        /// </summary>
        /// <param name="title">The title of the file dialog.</param>
        /// <param name="allowedExtensions">Allowed file extensions.</param>
        /// <returns>Selected file path, or null if canceled.</returns>
        public static string SelectFile(string title, string[] allowedExtensions)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = title;
                // Builds a filter such as "Allowed Files|*.wav;*.mp3". Extensions must include
                // their leading dot.
                string filter = "Allowed Files|" + string.Join(";", allowedExtensions.Select(ext => $"*{ext}"));
                openFileDialog.Filter = filter;
                openFileDialog.Multiselect = false;

                // Returns null when the dialog is cancelled or closed. Only a single file can be
                // picked.
                return openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : null;
            }
        }
    }
}
