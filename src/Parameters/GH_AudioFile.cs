/*
 * Defines Grasshopper parameters that hold audio input. GH_AudioFile and its WAV and MP3
 * subclasses store a chosen file path as text, while GH_PCMRawData stores samples already decoded
 * from a WAV file. Each adds a context-menu entry that opens a file dialog and puts the result in
 * as the parameter's only value. It then expires the solution so downstream components recompute.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GhostBat.Helpers;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;
using GhostBat.Components;
using NAudio.Wave;

namespace GhostBat.Parameters
{
    public abstract class GH_AudioFile : GH_Param<GH_String>
    {
        protected GH_AudioFile(string name, string nickname, string description, string extension)
            : base(name, nickname, description, "GhostBat", "Audio",  GH_ParamAccess.item)
        {
            // The extension must include the dot and be lowercase, such as ".wav". ValidateFile
            // compares it with a lowercased file extension, and OSHelper.SelectFile builds its
            // filter as "*" followed by this value.
            ExpectedExtension = extension;
        }

        protected string ExpectedExtension { get; }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            menu.Items.Add("Select Audio File...", null, SelectAudioFile);
        }

        private void SelectAudioFile(object sender, EventArgs e)
        {
            var filePath = OSHelper.SelectFile("Select Audio File", new[] { ExpectedExtension });
            // A cancelled dialog returns null and is ignored. A file that fails validation leaves
            // the current value in place and adds an error message.
            if (filePath != null && ValidateFile(filePath))
            {
                ClearData();
                // Old data is cleared first so the path becomes the single item at path {0}, and
                // ExpireSolution(true) then triggers a new solution.
                AddVolatileData(new GH_Path(0), 0, new GH_String(filePath));
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Validates if the selected file path exists and has the expected file extension.
        /// </summary>
        /// <param name="filePath">The file path to validate.</param>
        /// <returns>True if the file passes validation; otherwise, false.</returns>
        protected bool ValidateFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File not found.");
                return false;
            }

            // Only the file's extension is lowercased, so "Song.WAV" passes for ".wav".
            if (Path.GetExtension(filePath).ToLower() != ExpectedExtension)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid file type. Expected {ExpectedExtension}.");
                return false;
            }

            return true;
        }
    }

    public class GH_WAVFile : GH_AudioFile
    {
        public GH_WAVFile()
            : base("WAV File", "WAV", "Represents a WAV audio file", ".wav") { }

        /// <summary>
        /// ComponentGuid identifies this parameter in saved definitions, so it must stay the same
        /// and differ from every other object's.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-5678-90AB-CDEF-1234567890AB");

        protected override Bitmap Icon => LoadIcon();

        private static Bitmap LoadIcon()
        {
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("GhostBat.Properties.Resources.Icons.GhostBatLight.png"))
            {
                // A missing resource yields a blank 1x1 bitmap instead of null.
                return stream != null ? new Bitmap(stream) : new Bitmap(1, 1);
            }
        }
    }

    public class GH_MP3File : GH_AudioFile
    {
        public GH_MP3File()
            : base("MP3 File", "MP3", "Represents an MP3 audio file", ".mp3") { }

        public override Guid ComponentGuid => new Guid("B2C3D4E5-6789-0FAB-CDEF-234567890ABC");

        protected override Bitmap Icon => LoadIcon();

        private static Bitmap LoadIcon()
        {
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("GhostBat.Properties.Resources.Icons.GhostBatLight.png"))
            {
                return stream != null ? new Bitmap(stream) : new Bitmap(1, 1);
            }
        }
    }

    public class GH_PCMRawData : GH_Param<GH_ObjectWrapper>
	{
		public GH_PCMRawData()
			: base("PCM Raw Data", "PCM", "Represents raw PCM audio data", "GhostBat", "Audio", GH_ParamAccess.item)
		{ }

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			menu.Items.Add("Select PCM File...", null, SelectPCMFile);
		}

		private void SelectPCMFile(object sender, EventArgs e)
		{
			var filePath = OSHelper.SelectFile("Select PCM File", new[] { ".wav" });
			if (!string.IsNullOrEmpty(filePath))
			{
				ClearData();
				// The file is parsed here in the menu handler. Any exception from PCMParserHelper,
				// such as for a missing RIFF header, is raised from this click rather than during
				// a solution.
				AddVolatileData(new GH_Path(0), 0, new GH_ObjectWrapper(PCMParserHelper.ParsePCMFromWav(filePath)));
				ExpireSolution(true);
			}
		}

		protected override void CollectVolatileData_Custom()
		{
			foreach (var item in VolatileData.AllData(true))
			{
				// Items that do not wrap a PCMRawData only produce an error message and are not
				// removed from the data.
				if (!(item is GH_ObjectWrapper wrapper && wrapper.Value is PCMRawData))
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid PCM Data.");
				}
			}
		}

		public override Guid ComponentGuid => new Guid("C3D4E5F6-7890-1ABC-DEF2-34567890ABCD");

		protected override Bitmap Icon => LoadIcon();

		private static Bitmap LoadIcon()
		{
			using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("GhostBat.Properties.Resources.Icons.GhostBatLight.png"))
			{
				return stream != null ? new Bitmap(stream) : new Bitmap(1, 1);
			}
		}
	}
}
