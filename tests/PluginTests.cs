/*
 * Inspects the plugin assembly by reflection. It finds the one assembly-info type and checks its
 * details, creates every non-abstract exported active object, and checks the sorted nicknames of
 * components and parameters along with their category, subcategory and icon width. The last two
 * tests drive the file parameters' context menus through Host.SelectFile and check what each
 * accepts.
 */
using System.IO;
using System.Linq;
using GhostBat.Components;
using GhostBat.Helpers;
using GhostBat.Parameters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Xunit;
using static GhostBat.Tests.Host;

namespace GhostBat.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginGivesItsInfoComponentsAndParametersWithTheirIcons()
        {
            var types = typeof(ChannelCombiner).Assembly.GetExportedTypes().Where(t => !t.IsAbstract).ToList();
            // Single requires exactly one exported type deriving from GH_AssemblyInfo.
            var info = (GH_AssemblyInfo)System.Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal(new[] { "GhostBat", "1.0.0", "Sample Author", "author@mail.example" }, new[] { info.Name, info.Version, info.AuthorName, info.AuthorContact });

            // Every non-abstract GH_ActiveObject type needs a public parameterless constructor for
            // this.
            var objects = types.Where(t => typeof(GH_ActiveObject).IsAssignableFrom(t)).Select(t => (GH_ActiveObject)System.Activator.CreateInstance(t)).ToList();
            // Sorting makes the check independent of the order in which the types are listed.
            Assert.Equal(new[] { "AudioField", "AudioSegment", "ChanComb", "FreqGeom", "MeshAnim", "MP3Play", "MP3Samp", "SamplePattern" },
                objects.OfType<GH_Component>().Select(c => c.NickName).OrderBy(n => n));
            Assert.Equal(new[] { "MP3", "PCM", "WAV" }, objects.Where(o => !(o is GH_Component)).Select(p => p.NickName).OrderBy(n => n));
            foreach (var obj in objects)
            {
                Assert.Equal(("GhostBat", "Audio", 24), (obj.Category, obj.SubCategory, obj.Icon_24x24.Width));
                Assert.Empty(obj.Warning());
            }
        }

        [Fact]
        public void AudioFileParametersTakeAFileChosenInTheDialogOfTheirType()
        {
            // With no samples, this writes a mono 44100 Hz WAV with a header only.
            var wavPath = WriteWav("ghostbat-chosen.wav", 44100, 1);

            var wav = new GH_WAVFile();
            SelectFile(wav, "Select Audio File...", wavPath);
            Assert.Equal(wavPath, wav.VolatileData.AllData(true).Single().ToString());
            Assert.Empty(wav.Error());

            var mp3 = new GH_MP3File();
            // The MP3 parameter rejects a .wav by its extension and keeps no data.
            SelectFile(mp3, "Select Audio File...", wavPath);
            Assert.Empty(mp3.VolatileData.AllData(true));
            Assert.Equal("Invalid file type. Expected .mp3.", mp3.Error());

            var mp3Path = Path.ChangeExtension(wavPath, ".mp3");
            // Four zero bytes named .mp3 are accepted, so the content is not checked on selection.
            File.WriteAllBytes(mp3Path, new byte[4]);
            SelectFile(mp3, "Select Audio File...", mp3Path);
            Assert.Equal(mp3Path, mp3.VolatileData.AllData(true).Single().ToString());
        }

        [Fact]
        public void PcmParameterReadsTheWavChosenInTheDialog()
        {
            var pcm = new GH_PCMRawData();
            // At 8000 Hz mono, 16384 and -8192 read back as 0.5 and -0.25.
            SelectFile(pcm, "Select PCM File...", WriteWav("ghostbat-pcm.wav", 8000, 1, 16384, -8192));
            var data = (PCMRawData)((GH_ObjectWrapper)pcm.VolatileData.AllData(true).Single()).Value;
            Assert.Equal((8000, 1, 16), (data.SampleRate, data.NumChannels, data.BitDepth));
            Assert.Equal(new[] { 0.5, -0.25 }, data.Samples);
            Assert.Empty(pcm.Error());

            // Adding a wrapper around a string rather than PCMRawData makes the re-solved
            // parameter report an error.
            pcm.AddVolatileData(new GH_Path(0), 0, new GH_ObjectWrapper("not PCM"));
            pcm.ExpireSolution(true);
            Assert.Equal("Invalid PCM Data.", pcm.Error());
        }
    }
}
