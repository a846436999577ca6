/*
 * Runs texture packing end to end and checks the packed results. Each test activates one of the
 * fixture's profiles, writes small solid or two-tone PNGs into the work folder, drops them on a
 * new JobController and waits through a JobRun. It then reads the DDS files from the Output folder
 * with Dds and checks sizes, mip counts and exact texel bytes. Other tests load, edit, save and
 * reject profiles, switch the active profile, round-trip the local options and assemble a cube map
 * with AssembleJob. The active profile and local options live in the shared MySettingsProvider
 * singleton, so each test activates what it needs and the local options test puts the defaults
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using OpenCvSharp;
using TexturePacking.Entities;
using TexturePacking.TextureArrayEntities;
using Xunit;

namespace VRage.Tests.TexturePacking
{
    /// <summary>
    /// The packing jobs run through their own code (JobController, Job, the profiles and the local
    /// options) with the texconv and texassemble stand-ins in Tools/, as the main window runs them.
    /// </summary>
    [Collection("TexturePacking")]
    public class TexturePackingTests
    {
        /// <summary>
        /// Scalars are in OpenCV's B, G, R order, which matches the B, G, R, A order Dds.Texel
        /// returns; opaque RED reads back as { 0, 0, 255, 255 }.
        /// </summary>
        static readonly Scalar RED = new Scalar(0, 0, 255), BLUE = new Scalar(255, 0, 0);
        private readonly TexturePackingFixture m_fixture;

        public TexturePackingTests(TexturePackingFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// Inputs and expected outputs both live under the work folder. Relative output folders
        /// such as Output resolve there because it is the current directory.
        /// </summary>
        string InWork(params string[] parts)
        {
            return Path.Combine(new[] { m_fixture.WorkFolder }.Concat(parts).ToArray());
        }

        /// <summary>
        /// The active profile is process-wide, so a test that skips this inherits whichever profile
        /// ran last; only the profile-reading tests do without it.
        /// </summary>
        static void Activate(string name)
        {
            MySettingsProvider.Instance.MakeActive(MySettingsProvider.Instance.Get(name));
        }

        /// <summary>
        /// JobRun subscribes before NewDrop, so no event raised by the drop is missed; Wait returns
        /// once the queue reports NoJob.
        /// </summary>
        static JobRun Drop(JobController controller, params string[] files)
        {
            var run = new JobRun(controller);
            controller.NewDrop(files.ToList());
            run.Wait();
            return run;
        }

        [Fact]
        public void PacksColourAndAlphaPairWithDilation()
        {
            Activate("Pair");
            // Red on the left and blue on the right. The alpha image is opaque on the left and
            // transparent on the right, so dilation should replace the blue with red.
            var colour = TexturePackingFixture.WriteImage(InWork("pair", "rock_diff.png"), 8, 8, RED, BLUE);
            var alpha = TexturePackingFixture.WriteImage(InWork("pair", "rock_alpha.png"), 8, 8, new Scalar(255), new Scalar(0), 1);

            var run = Drop(new JobController(), colour, alpha);

            Assert.Empty(run.Errors);
            Assert.Single(run.Finished);
            Assert.Contains(run.Messages, m => m.StartsWith("writing ") && m.EndsWith("rock_cm.dds"));
            var dds = new Dds(InWork("Output", "rock_cm.dds"));
            Assert.Equal(8, dds.Width);
            Assert.Equal(8, dds.Height);
            // The profile's 3 mipmaps, fewer than the 4 an 8x8 texture allows.
            Assert.Equal(3, dds.Mipmaps);
            // Texel (1, 1) is in the opaque left half and keeps its red.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, dds.Texel(1, 1));
            // The transparent half takes the colour dilated from the opaque half.
            Assert.Equal(new byte[] { 0, 0, 255, 0 }, dds.Texel(6, 1));

            // Without an alpha file, the alpha takes the default value, here set on the channel's second stream.
            var profile = InWork("pair", "DefaultAlpha");
            // The Replace adds a second A stream, with suffix mask and default 128, right after
            // the alpha stream; no mask file exists and the alpha suffix is empty here.
            File.WriteAllText(profile, TexturePackingFixture.Config("linear", "", string.Format(TexturePackingFixture.PAIR, "False", "False", 0, ""))
                .Replace("alpha</stream>", "alpha</stream>\n    <stream channel=\"A\" linearSpace=\"True\" default=\"128\">mask</stream>"));
            // Built from the path directly, since this file is not inside a Profiles/ folder the
            // provider lists.
            MySettingsProvider.Instance.MakeActive(new Profile(profile));
            run = Drop(new JobController(), colour);
            Assert.Empty(run.Errors);
            // This overwrites the earlier rock_cm.dds. The alpha image's left half is 255, so
            // reading 128 at (1, 1) shows the default was used.
            Assert.Equal(128, new Dds(InWork("Output", "rock_cm.dds")).Texel(1, 1)[3]);
        }

        [Fact]
        public void PacksFoldersOneJobEachWithPremultipliedAlpha()
        {
            Activate("Premultiplied");
            // Uniform grey 200 on both halves, while the alpha is 255 on the left and 128 on the
            // right.
            var grey = new Scalar(200, 200, 200);
            foreach (var name in new[] { "slate", "wood" })
            {
                TexturePackingFixture.WriteImage(InWork("folders", name, name + "_diff.png"), 8, 8, grey, grey);
                TexturePackingFixture.WriteImage(InWork("folders", name, name + "_alpha.png"), 8, 8, new Scalar(255), new Scalar(128), 1);
            }

            // Dropping two folders makes one job per folder, each pairing the diff and alpha
            // images found inside it.
            var run = Drop(new JobController(), InWork("folders", "slate"), InWork("folders", "wood"));

            Assert.Empty(run.Errors);
            Assert.Equal(2, run.Finished.Count);
            foreach (var name in new[] { "slate", "wood" })
            {
                var dds = new Dds(InWork("Output", name + "_cm.dds"));
                // One unit of slack on each side allows for rounding in the colour conversions.
                Assert.InRange(dds.Texel(1, 1)[2], 199, 201);
                Assert.Equal(255, dds.Texel(1, 1)[3]);
                // sRGB 200 is premultiplied in linear space by the linear mask 128/255.
                Assert.InRange(dds.Texel(6, 1)[2], Premultiplied(200, 128) - 1, Premultiplied(200, 128) + 1);
                Assert.Equal(128, dds.Texel(6, 1)[3]);
            }
        }

        /// <summary>
        /// Converts the sRGB value to linear, scales it by alpha / 255 and converts back. For 200
        /// and 128: 200/255 = 0.784 is about 0.578 in linear space; times 0.502 that gives 0.290,
        /// which encodes back to 0.575, or 147 out of 255.
        /// </summary>
        static int Premultiplied(int colour, int alpha)
        {
            double c = colour / 255.0;
            // The 0.04045 and 0.0031308 thresholds select the linear segment that the standard
            // sRGB curve uses for dark values.
            double linear = (c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4)) * alpha / 255.0;
            return (int)Math.Round((linear <= 0.0031308 ? linear * 12.92 : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055) * 255);
        }

        [Fact]
        public void PacksGrayscaleStream()
        {
            Activate("Gray");
            // 8 wide and 4 high, grey 50 on the left and 150 on the right, so width and height
            // can't be swapped unnoticed.
            var height = TexturePackingFixture.WriteImage(InWork("gray", "cliff_height.png"), 8, 4, new Scalar(50), new Scalar(150), 1);

            var run = Drop(new JobController(), height);

            Assert.Empty(run.Errors);
            // This line is logged only while the local options' Verbose is on;
            // SavesAndLoadsLocalOptions checks the off case.
            Assert.Contains("ChannelPacking Mode: Grayscale", run.Messages);
            var dds = new Dds(InWork("Output", "cliff_height.dds"));
            Assert.Equal(8, dds.Width);
            Assert.Equal(4, dds.Height);
            // The grayscale value fills B, G and R, and alpha reads 255. (0, 0) is in the left
            // half and (7, 3) is the bottom-right texel.
            Assert.Equal(new byte[] { 50, 50, 50, 255 }, dds.Texel(0, 0));
            Assert.Equal(new byte[] { 150, 150, 150, 255 }, dds.Texel(7, 3));
        }

        [Fact]
        public void ResizesToProfileSize()
        {
            Activate("Resize");
            // Solid inputs, so whatever weights the cubic filter uses, every resized texel stays
            // red and opaque.
            var colour = TexturePackingFixture.WriteImage(InWork("resize", "tile_diff.png"), 16, 16, RED, RED);
            var alpha = TexturePackingFixture.WriteImage(InWork("resize", "tile_alpha.png"), 16, 16, new Scalar(255), new Scalar(255), 1);

            var run = Drop(new JobController(), colour, alpha);

            Assert.Empty(run.Errors);
            Assert.Contains("Resizing channel: RGB", run.Messages);
            Assert.Contains("Resizing channel: A", run.Messages);
            var dds = new Dds(InWork("Output", "tile_cm.dds"));
            // The profile's 4x4 replaces the 16x16 source size.
            Assert.Equal(4, dds.Width);
            Assert.Equal(4, dds.Height);
            // Still 3, since a 4x4 texture also has three levels: 4, 2 and 1.
            Assert.Equal(3, dds.Mipmaps);
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, dds.Texel(2, 2));
        }

        [Fact]
        public void PairOfDifferentSizesTakesTheColourSize()
        {
            Activate("Pair");
            var colour = TexturePackingFixture.WriteImage(InWork("sizes", "bark_diff.png"), 8, 8, RED, RED);
            // The alpha is 4x4 against an 8x8 colour image; its left two columns are 255 and its
            // right two are 0.
            var alpha = TexturePackingFixture.WriteImage(InWork("sizes", "bark_alpha.png"), 4, 4, new Scalar(255), new Scalar(0), 1);

            var run = Drop(new JobController(), colour, alpha);

            Assert.Empty(run.Errors);
            // Only the alpha is resized, and the job says so.
            Assert.Contains("Resizing channel: A", run.Messages);
            Assert.DoesNotContain("Resizing channel: RGB", run.Messages);
            var dds = new Dds(InWork("Output", "bark_cm.dds"));
            Assert.Equal(8, dds.Width);
            // Columns 0 and 7 lie at the outer edges, away from the step between the halves, so
            // the upscaled alpha keeps the pure 255 and 0 there.
            Assert.Equal(255, dds.Texel(0, 4)[3]);
            Assert.Equal(0, dds.Texel(7, 4)[3]);
        }

        [Fact]
        public void RestartsFailedJob()
        {
            Activate("Pair");
            var colour = InWork("restart", "stone_diff.png");
            Directory.CreateDirectory(Path.GetDirectoryName(colour));
            // Plain text under a .png name makes loading the colour fail, so the job errors
            // instead of finishing.
            File.WriteAllText(colour, "not an image");
            var alpha = TexturePackingFixture.WriteImage(InWork("restart", "stone_alpha.png"), 8, 8, new Scalar(255), new Scalar(255), 1);
            var controller = new JobController();

            var run = Drop(controller, colour, alpha);

            // Kept so the very same Job object can be restarted below.
            var failed = Assert.Single(run.Errors);
            Assert.Empty(run.Finished);
            // The message names the RGB mode step where the load failed.
            Assert.Contains(run.Messages, m => m.StartsWith("ERROR during ExecuteRGBMode"));
            Assert.False(File.Exists(InWork("Output", "stone_cm.dds")));

            // The texture is saved again, and the failed job is restarted as the job list's menu does.
            TexturePackingFixture.WriteImage(colour, 8, 8, BLUE, BLUE);
            // Same controller and same run: the run's handlers are still attached and Wait was
            // reset, so the second Wait sees the restarted job's NoJob.
            controller.RestartJob(failed);
            run.Wait();

            Assert.Same(failed, Assert.Single(run.Finished));
            // (4, 4) now reads blue, B 255, and the alpha image is fully opaque.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new Dds(InWork("Output", "stone_cm.dds")).Texel(4, 4));
        }

        [Fact]
        public void LoadsValidatesAndSavesProfile()
        {
            // Read from the provider by name without making it active.
            var loaded = MySettingsProvider.Instance.Get("Pair");
            Assert.True(loaded.ValidateSettings());
            Assert.Equal("linear", loaded.ResizeInterpolation);
            Assert.Equal(3, loaded.MipmapsCount);
            Assert.Equal("alpha", loaded.AlphamaskSuffix);
            var texture = Assert.Single(loaded.Textures);
            Assert.Equal("cm", texture.Suffix);
            Assert.Equal(new[] { "RGB", "A" }, texture.Streams.Select(s => s.Channel));
            Assert.True(texture.Streams[0].Dilate);
            // The file says BC7_SRGB, and the profile exposes it as the internal format name
            // BC7_UNORM_SRGB.
            Assert.Equal("BC7_UNORM_SRGB", texture.CompressInternalFormat);

            var path = InWork("saved", "TexturePacking");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Works on a copy, so the shared Pair profile that other tests activate is never
            // rewritten.
            File.Copy(loaded.ConfigFile, path);
            var profile = new Profile(path);
            profile.MipmapsCount = 5;
            profile.ResizeInterpolation = "Lanczos4";
            // Width and height are held as strings in the profile.
            profile.Textures[0].Width = "32";
            profile.Textures[0].Height = "16";
            profile.Save();

            var again = new Profile(path);
            Assert.True(again.ValidateSettings());
            Assert.Equal(5, again.MipmapsCount);
            // Saved as Lanczos4 but read back in lower case, and mapped to OpenCV's Lanczos4 flag.
            Assert.Equal("lanczos4", again.ResizeInterpolation);
            Assert.Equal(InterpolationFlags.Lanczos4, again.ResizeInterpolationInternal);
            Assert.Equal("32", again.Textures[0].Width);
            Assert.Equal("16", again.Textures[0].Height);
            // The stream suffixes come through the save unchanged.
            Assert.Equal(new[] { "diff", "alpha" }, again.Textures[0].Streams.Select(s => s.Suffix));

            // A missing file is written with the defaults, which do not validate until edited.
            var fresh = new Profile(InWork("saved", "Fresh"));
            // Constructing the Profile is what created the file.
            Assert.True(File.Exists(InWork("saved", "Fresh")));
            Assert.False(fresh.ValidateSettings());
        }

        [Fact]
        public void RejectsInvalidProfile()
        {
            // An unknown compression format.
            Assert.False(MySettingsProvider.Instance.Get("Broken").ValidateSettings());

            var folder = InWork("invalid");
            Directory.CreateDirectory(folder);
            // sharpest is not an interpolation name the profile accepts.
            File.WriteAllText(Path.Combine(folder, "interpolation"), TexturePackingFixture.Config("sharpest", "", TexturePackingFixture.GRAY));
            Assert.False(new Profile(Path.Combine(folder, "interpolation")).ValidateSettings());
            // More than one batch needs a suffix on every stream.
            File.WriteAllText(Path.Combine(folder, "batch"), TexturePackingFixture.Config("linear", "", TexturePackingFixture.GRAY).Replace("<batchCount>1", "<batchCount>2"));
            // GRAY's stream has an empty suffix. With batchCount 2 the file fails, while the same
            // file with 1 passes below, so the batch count is the only difference.
            Assert.False(new Profile(Path.Combine(folder, "batch")).ValidateSettings());
            File.WriteAllText(Path.Combine(folder, "valid"), TexturePackingFixture.Config("linear", "", TexturePackingFixture.GRAY));
            // The control case: the same template, with batch count 1 and a known interpolation,
            // validates.
            Assert.True(new Profile(Path.Combine(folder, "valid")).ValidateSettings());
        }

        [Fact]
        public void PicksActiveProfile()
        {
            var settings = MySettingsProvider.Instance;
            // The provider lists exactly the profile folders the fixture wrote. They are sorted
            // here so the check does not depend on listing order.
            Assert.Equal(new[] { "Broken", "Gray", "Pair", "Premultiplied", "Resize" }, settings.SettingNames.OrderBy(n => n));
            var colour = TexturePackingFixture.WriteImage(InWork("active", "moss_diff.png"), 4, 4, RED, RED);

            Activate("Gray");
            Assert.Equal("Gray", settings.ActiveName);
            // Active is the same instance that Get returns.
            Assert.Same(settings.Get("Gray"), settings.Active);
            var controller = new JobController();
            Drop(controller, colour);
            // LastJobSequence holds only the latest drop's jobs. GRAY's empty suffix keeps the
            // input name moss_diff.
            Assert.Equal("moss_diff.dds", Assert.Single(controller.LastJobSequence).OutputFile);

            Activate("Premultiplied");
            Assert.Equal("Premultiplied", settings.ActiveName);
            // The second drop on the same controller adds an alpha file, which the Premultiplied
            // pair consumes together with the colour.
            Drop(controller, colour, TexturePackingFixture.WriteImage(InWork("active", "moss_alpha.png"), 4, 4, new Scalar(255), new Scalar(255), 1));
            Assert.Equal("moss_cm.dds", Assert.Single(controller.LastJobSequence).OutputFile);
            // The first drop's output is still in Output next to the second's.
            Assert.True(File.Exists(InWork("Output", "moss_diff.dds")));
            Assert.True(File.Exists(InWork("Output", "moss_cm.dds")));
        }

        [Fact]
        public void SavesAndLoadsLocalOptions()
        {
            // The instance is shared, so the finally block puts back the values other tests depend
            // on.
            var local = MySettingsProvider.Instance.LocalSettings;
            try
            {
                local.OutputFilePath = "Packed";
                local.Verbose = false;
                local.SelectedProfileName = "Gray";
                // Writes LocalSettings.xml to the current directory, which is the work folder.
                local.Serialize();

                Assert.True(File.Exists(InWork("LocalSettings.xml")));
                var loaded = MyLocalSettings.Deserialize();
                Assert.Equal("Packed", loaded.OutputFilePath);
                Assert.False(loaded.Verbose);
                // KeepOpen and GenerateDefaults are not set here, so true is what the shared
                // instance already held.
                Assert.True(loaded.KeepOpen);
                Assert.True(loaded.GenerateDefaults);
                Assert.Equal("Gray", loaded.SelectedProfileName);

                // Jobs follow the options: output folder, and no verbose lines.
                Activate(loaded.SelectedProfileName);
                // The output goes to Packed under the work folder, and with Verbose off the mode
                // line seen in PacksGrayscaleStream is not logged.
                var run = Drop(new JobController(), TexturePackingFixture.WriteImage(InWork("local", "sand_height.png"), 4, 4, new Scalar(9), new Scalar(9), 1));
                Assert.Single(run.Finished);
                Assert.True(File.Exists(InWork("Packed", "sand_height.dds")));
                Assert.DoesNotContain("ChannelPacking Mode: Grayscale", run.Messages);
            }
            finally
            {
                // Restores the Output folder and Verbose that the other tests expect, clears the
                // selected profile and deletes the saved file.
                local.OutputFilePath = "Output";
                local.Verbose = true;
                local.SelectedProfileName = null;
                File.Delete(InWork("LocalSettings.xml"));
            }
        }

        [Fact]
        public void AssemblesCubeFromSixImages()
        {
            Activate("Pair");
            // Six solid faces in distinct BGR colours, so each face's data can be matched to its
            // source image.
            var colours = new[] { RED, BLUE, new Scalar(0, 255, 0), new Scalar(0, 255, 255), new Scalar(255, 0, 255), new Scalar(255, 255, 0) };
            var faces = colours.Select((c, i) => TexturePackingFixture.WriteImage(InWork("cube", "sky_" + i + ".png"), 4, 4, c, c)).ToList();
            // Five images fail the cube count check and six pass.
            Assert.False(AssembleJob.HasValidImageCount(AssemblerMode.Cube, 5));
            Assert.True(AssembleJob.HasValidImageCount(AssemblerMode.Cube, 6));

            // The assembler window's values: cube, 8x8, 2 mipmaps, no compression, sRGB input.
            var job = new AssembleJob(faces, AssemblerMode.Cube, 8, 8, 2, null, false);
            var messages = RunAssemble(job, true);

            // The result is named sky_Cube.dds and placed in the Output folder.
            Assert.Equal(InWork("Output", "sky_Cube.dds"), job.OutputFile);
            Assert.Contains(messages, m => m.StartsWith("writing cube (8x8,2 R8G8B8A8_UNORM)"));
            var dds = new Dds(job.OutputFile);
            Assert.Equal(8, dds.Width);
            Assert.Equal(2, dds.Mipmaps);
            Assert.Equal(0xfe00, dds.Caps2);
            // Six faces, each with an 8x8 top level and a 4x4 second level, at four bytes a texel:
            // 6 * (64 + 16) * 4 = 1920 bytes.
            Assert.Equal(6 * (8 * 8 + 4 * 4) * 4, dds.Data.Length);
            // Each face starts (64 + 16) * 4 = 320 bytes after the one before. Corners (0, 0) and
            // (7, 7) of its top level, upscaled from 4x4, must match the face colour with alpha
            // 255; the bytes are widened to double to compare with the Scalar's values.
            for (int face = 0; face < 6; face++)
                foreach (var corner in new[] { 0, 7 })
                    Assert.Equal(new[] { colours[face].Val0, colours[face].Val1, colours[face].Val2, 255 }, dds.Texel(corner, corner, face * (8 * 8 + 4 * 4) * 4).Select(b => (double)b));

            // Five images make no cube.
            RunAssemble(new AssembleJob(faces.Take(5).ToList(), AssemblerMode.Cube, null, null, 1, "BC1", true), false);
        }

        /// <summary>
        /// Waits for either Finished or ErrorMessage, whichever comes first, and fails unless the
        /// outcome matches succeeds. Error text goes into the messages, which also form the failure
        /// text.
        /// </summary>
        static List<string> RunAssemble(AssembleJob job, bool succeeds)
        {
            var messages = new List<string>();
            var done = new ManualResetEventSlim();
            bool finished = false;
            job.Message += (s, e) => { lock (messages) messages.Add(e.Content); };
            job.ErrorMessage += (s, e) => { lock (messages) messages.Add(e.Content); done.Set(); };
            job.Finished += (s, e) => { finished = true; done.Set(); };
            // Handlers are attached before Start, so an early failure is still caught.
            job.Start();
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            Assert.True(finished == succeeds, string.Join("\n", messages));
            return messages;
        }
    }
}
