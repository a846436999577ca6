/*
 * Sets up one temporary work folder shared by the texture packing tests. It writes five profile
 * files under Profiles/, then makes that folder the process's current directory so the settings
 * provider finds them; Dispose switches back and deletes everything. Config and the SETTINGS, PAIR
 * and GRAY templates build profile XML, and tests also use them for their own profile files.
 * WriteImage makes two-tone source images with OpenCV, JobRun turns a JobController's events into
 * lists plus a blocking Wait, and Dds reads the packed output's header fields and texel bytes
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OpenCvSharp;
using TexturePacking.Entities;
using Xunit;

namespace VRage.Tests.TexturePacking
{
    /// <summary>
    /// The settings provider reads Profiles/ and LocalSettings.xml from the current directory once,
    /// so the tests share one work folder and run alone, after the parallel ones.
    /// </summary>
    [CollectionDefinition("TexturePacking", DisableParallelization = true)]
    public class TexturePackingCollection : ICollectionFixture<TexturePackingFixture>
    {
    }

    public class TexturePackingFixture : IDisposable
    {
        /// <summary>
        /// {0} is the resize interpolation name and {1} the alpha suffix, which is used for both
        /// the alpha mask and the dilation mask, so an empty {1} leaves both suffixes empty.
        /// </summary>
        const string SETTINGS = @"<settings>
    <resizeInterpolation>{0}</resizeInterpolation>
    <mipmapsCount>3</mipmapsCount>
    <batchCount>1</batchCount>
    <alphamaskSuffix>{1}</alphamaskSuffix>
    <alphamaskIsLinear>True</alphamaskIsLinear>
    <alphamaskChannelMode>GRAYSCALE</alphamaskChannelMode>
    <dilationAlphamaskSuffix>{1}</dilationAlphamaskSuffix>
    <dilationThreshold>0</dilationThreshold>
    <imageFilteringMethod>DEFAULT</imageFilteringMethod>
  </settings>";

        // Colour + alpha pair "name_diff" + "name_alpha" into "name_cm.dds".
        public const string PAIR = @"<output_texture>
    <suffix>cm</suffix>
    <stream channel=""RGB"" sourceChannel=""RGB"" dilate=""{0}"" premulAlpha=""{1}"">diff</stream>
    <stream channel=""A"" sourceChannel=""A"" linearSpace=""True"">alpha</stream>
    <resizeMode>{2}</resizeMode>{3}
    <compression>BC7_SRGB</compression>
  </output_texture>";

        /// <summary>
        /// One grayscale stream with empty suffixes, so the output keeps the input's base name:
        /// cliff_height.png packs to cliff_height.dds.
        /// </summary>
        public const string GRAY = @"<output_texture>
    <suffix></suffix>
    <stream channel=""Grayscale"" linearSpace=""True""></stream>
    <resizeMode>0</resizeMode>
    <compression>BC4</compression>
  </output_texture>";

        public string WorkFolder { get; private set; }
        private string m_oldDirectory;

        public TexturePackingFixture()
        {
            m_oldDirectory = Directory.GetCurrentDirectory();
            // A new GUID-named folder on each run, so files from an earlier run are never in it.
            WorkFolder = Path.Combine(Path.GetTempPath(), "tp-tests-" + Guid.NewGuid().ToString("N"));
            // PAIR's arguments are dilate, premulAlpha, resizeMode and extra elements placed right
            // after resizeMode. WriteProfile's CreateDirectory also creates WorkFolder itself,
            // which SetCurrentDirectory further down needs.
            WriteProfile("Pair", Config("linear", "alpha", string.Format(PAIR, "True", "False", 0, "")));
            WriteProfile("Premultiplied", Config("linear", "alpha", string.Format(PAIR, "False", "True", 0, "")));
            // The extra elements give Resize a 4x4 target size, and it uses cubic interpolation
            // instead of linear.
            WriteProfile("Resize", Config("cubic", "alpha", string.Format(PAIR, "False", "False", 0, "\n    <width>4</width>\n    <height>4</height>")));
            WriteProfile("Gray", Config("linear", "", GRAY));
            // Broken matches Pair except for an unknown compression name, which
            // RejectsInvalidProfile expects to fail validation.
            WriteProfile("Broken", Config("linear", "alpha", string.Format(PAIR, "False", "False", 0, "").Replace("BC7_SRGB", "XYZ")));
            // Must come after every profile is written and before the first use of
            // MySettingsProvider.Instance, because the provider reads from the current directory.
            Directory.SetCurrentDirectory(WorkFolder);
            // As the main window does at start.
            Directory.CreateDirectory(MySettingsProvider.Instance.Active.TempFolderPath);
        }

        public static string Config(string interpolation, string alphaSuffix, string textures)
        {
            // Example: Config("linear", "", GRAY) gives the XML declaration, then a config element
            // holding the settings block with empty alpha suffixes, then the GRAY output_texture.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<config>\n  " + string.Format(SETTINGS, interpolation, alphaSuffix) + "\n  " + textures + "\n</config>\n";
        }

        private void WriteProfile(string name, string xml)
        {
            // Each profile is a file named TexturePacking inside a folder named after the profile,
            // and those folder names are what SettingNames lists in PicksActiveProfile.
            var folder = Path.Combine(WorkFolder, "Profiles", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "TexturePacking"), xml);
        }

        public void Dispose()
        {
            // Restored before the delete, so the folder being removed is no longer the current
            // directory.
            Directory.SetCurrentDirectory(m_oldDirectory);
            // Recursive, so outputs, profiles and test inputs all go together.
            Directory.Delete(WorkFolder, true);
        }

        /// <summary>
        /// Writes a BGR image whose left half is left and right half is right.
        /// </summary>
        public static string WriteImage(string path, int width, int height, Scalar left, Scalar right, int channels = 3)
        {
            // Creates any missing parent folders, so callers can name new subfolders freely.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The Mat starts filled with left; with one channel, only the Scalar's first value is
            // used.
            using (var image = new Mat(height, width, channels == 1 ? MatType.CV_8UC1 : MatType.CV_8UC3, left))
            {
                // The right part starts at width / 2 and takes the rest. For width 8, columns 4 to
                // 7 get right; for an odd width 5, the right part is 3 columns wide.
                image[new Rect(width / 2, 0, width - width / 2, height)].SetTo(right);
                // SaveImage picks the file format from the path's extension.
                image.SaveImage(path);
            }
            return path;
        }
    }

    /// <summary>
    /// Collects a JobController's events; Wait returns once the queue has run empty.
    /// </summary>
    class JobRun
    {
        /// <summary>
        /// Each handler locks its list, so adds from more than one thread cannot interleave. Tests
        /// read the lists only after Wait returns.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public readonly List<Job> Finished = new List<Job>();
        public readonly List<Job> Errors = new List<Job>();
        /// <summary>
        /// Set by NoJob and stays set until Wait resets it.
        /// </summary>
        private readonly ManualResetEventSlim m_done = new ManualResetEventSlim();

        /// <summary>
        /// Handlers are never detached, so a controller reused across several Drop calls keeps
        /// feeding every JobRun made on it.
        /// </summary>
        public JobRun(JobController controller)
        {
            controller.Message += (s, e) => { lock (Messages) Messages.Add(e.Content); };
            controller.FinishedJob += (s, e) => { lock (Finished) Finished.Add(e.Job); };
            controller.ErrorJob += (s, e) => { lock (Errors) Errors.Add(e.Job); };
            controller.NoJob += (s, e) => m_done.Set();
        }

        public void Wait()
        {
            // The 60 second timeout turns a stuck queue into a failure whose text carries the
            // messages logged so far.
            Assert.True(m_done.Wait(TimeSpan.FromSeconds(60)), "The jobs did not end: " + string.Join("\n", Messages));
            // The reset lets the same JobRun wait a second time, as RestartsFailedJob does after
            // RestartJob.
            m_done.Reset();
        }
    }

    /// <summary>
    /// Reads the A8R8G8B8 DDS files the tool stand-ins write.
    /// </summary>
    class Dds
    {
        public int Width, Height, Depth, Mipmaps, Caps2, ArraySize;
        public byte[] Data;

        public Dds(string path)
        {
            var bytes = File.ReadAllBytes(path);
            // The four-byte magic is checked before any offset is trusted.
            Assert.Equal("DDS ", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // Height comes before width in the header.
            Height = BitConverter.ToInt32(bytes, 12);
            Width = BitConverter.ToInt32(bytes, 16);
            Depth = BitConverter.ToInt32(bytes, 24);
            Mipmaps = BitConverter.ToInt32(bytes, 28);
            Caps2 = BitConverter.ToInt32(bytes, 112);
            // When offset 84 holds the DX10 code, a 20-byte extension follows the 128-byte header.
            // Its array size is 12 bytes into the extension; without it, ArraySize is 1.
            var dx10 = BitConverter.ToInt32(bytes, 84) == 0x30315844;
            ArraySize = dx10 ? BitConverter.ToInt32(bytes, 128 + 12) : 1;
            // Data is everything after the headers: all faces, slices and mip levels, in the order
            // stored.
            Data = new byte[bytes.Length - (dx10 ? 148 : 128)];
            Array.Copy(bytes, bytes.Length - Data.Length, Data, 0, Data.Length);
        }

        /// <summary>
        /// B, G, R, A of a texel of the top level of the first image.
        /// </summary>
        public byte[] Texel(int x, int y, int offset = 0)
        {
            var texel = new byte[4];
            // The texel starts (y * Width + x) * 4 bytes past offset, so Texel(6, 1) on an 8-wide
            // image reads bytes 56 to 59. offset is a byte count, used to reach later faces.
            Array.Copy(Data, offset + (y * Width + x) * 4, texel, 0, 4);
            return texel;
        }
    }
}
