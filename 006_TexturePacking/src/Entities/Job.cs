/*
 * Packs one group of source images into a single texture and compresses it to DDS. The constructor
 * resolves the output folder from settings, matches the workspace files to the configured streams
 * by suffix, and derives the intermediate TIFF and final DDS names. Start runs channel packing on
 * a new thread. It picks RGB, grayscale or separate R/G/B/A mode from the stream channels, then
 * loads, premultiplies, dilates, resizes and color-converts each stream, merges them and saves a
 * TIFF in the temp folder. UpdateStatus checks that the TIFF exists and launches texconv. The
 * tool's exit callback calls UpdateStatus again, which checks for the DDS and raises Finished.
 * Progress and failures go out through three message events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DilationForm;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using TexturePacking.Utils;
using DilationFilter;
using Size = OpenCvSharp.Size;

namespace TexturePacking.Entities
{
    /// <summary>
    /// One instance handles one output texture. The constructor sets the fields that the packing
    /// thread and the process callbacks later read. currentStatus records which step UpdateStatus
    /// will advance next.
    /// </summary>
    public class Job
    {
        /// <summary>
        /// Current Job id. 
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Output texture name in workspace.
        /// </summary>
        public string OutputFile { get; private set; }

        /// <summary>
        /// Maps each stream suffix to the matched file path, or to an empty string when no file
        /// matched. GetJobFiles builds it once in the constructor, and the channel lookup reads it.
        /// </summary>
        private Dictionary<string, string> suffixFiles;

        /// <summary>
        /// Working directory used when running the external tools.
        /// </summary>
        private string workingDirectory;

        /// <summary>
        /// Absolute path where the texture will be outputed.
        /// </summary>
        private string outputPath;

        /// <summary>
        /// Final texture name (.tiff). 
        /// </summary>
        private string preOutputFile;

        /// <summary>
        /// Base name of the texture found in the directory. (Ex.: name_xxx.ext => name)
        /// </summary>
        private string fileBasename;

        /// <summary>
        /// Mipmaps configuration in the settings file.
        /// </summary>
        private int mipmapsCount;

        private int currentFileIndex;

        /// <summary>
        /// Start sets it to CheckingFiles and StartChannelPacking sets it to ChannelPacking. It is
        /// set to Compressing just before, and again inside, CompressTexture. UpdateStatus switches
        /// on it to choose the next step.
        /// </summary>
        private Status currentStatus;

        /// <summary>
        /// Selected texture group for this job.
        /// </summary>
        private TextureConfig textureConfiguration;

        /// <summary>
        /// Explicity output width provided in the settings file.
        /// </summary>
        private int? width;

        /// <summary>
        /// Explicity output height provided in the settings file.
        /// </summary>
        private int? height;

        /// <summary>
        /// The output texture size.
        /// If no Input Texture is created, the size is set explicity in the <see cref="height"/> and <see cref="width"/> variables.
        /// If at least one channel came from a file, the size is taken from the input textures found by the job.
        /// </summary>
        private Size outputTextureSize;

        private Dilation m_dilation;

        /// <summary>
        /// Used to premultiply streams. In multiple-channel mode its size is also the first guess
        /// at the image size.
        /// </summary>
        private Mat alphaMask;

        /// <summary>
        /// Built once in the constructor and handed to every dilation call. It stays null when no
        /// dilation mask Mat is passed, and then any stream set to dilate fails its mode's check.
        /// </summary>
        private Bitmap dilationAlphamaskImage;

        /// <summary>
        /// Passed to texconv as "-if" unless it is DEFAULT.
        /// </summary>
        private ImageFilteringMethod filteringMethod;

        /// <summary>
        /// Dilation to be applied to the channel.
        /// </summary>
        private Dilation dilation
        {
            // Returns the stored instance when one is set; otherwise each access creates a new
            // Dilation.
            get { return m_dilation ?? new Dilation(); }
        }

        /// <summary>
        /// StatusMessage carries job milestones and texconv lines that look like errors.
        /// VerboseMessage carries detail. ErrorMessage carries failures. Finished is raised only
        /// after the DDS file is found.
        /// </summary>
        public event NewMessageEventHandler StatusMessage;

        public event NewMessageEventHandler VerboseMessage;

        public event NewMessageEventHandler ErrorMessage;

        public event EventHandler Finished;

        public Job(int id, List<string> allFiles, TextureConfig textureConfig, Mat alphaMat, Mat dilationAlphaMat)
        {
            this.ID = id;
            this.textureConfiguration = textureConfig.Clone();

            int value;
            // Width or Height text that is empty or not an integer leaves the explicit size null,
            // so that dimension is never overridden.
            if (int.TryParse(this.textureConfiguration.Width, out value))
            {
                this.width = value;
            }
            else
            {
                this.width = null;
            }
            if (int.TryParse(this.textureConfiguration.Height, out value))
            {
                this.height = value;
            }
            else
            {
                this.height = null;
            }

            this.alphaMask = alphaMat;
            // Converted once here so that each DilateChannel call reuses the same 8bpp mask
            // bitmap.
            if (dilationAlphaMat != null) this.dilationAlphamaskImage = BitmapConverter.ToBitmap(dilationAlphaMat, PixelFormat.Format8bppIndexed);

            this.workingDirectory = MySettingsProvider.Instance.Active.ToolsPath;

            this.outputPath = MySettingsProvider.Instance.LocalSettings.OutputFilePath;
            this.filteringMethod = MySettingsProvider.Instance.Active.ImageFilteringMethod;

            // A configured path of ".." or an empty path falls back to an Output folder under the
            // current directory.
            if (this.outputPath == ".." || string.IsNullOrEmpty(this.outputPath))
            {
                this.outputPath = Path.Combine(Directory.GetCurrentDirectory(), "Output");
            }

            // A relative path is resolved against the current directory.
            if (!Path.IsPathRooted(this.outputPath))
            {
                this.outputPath = Path.Combine(Directory.GetCurrentDirectory(), this.outputPath);
            }

            if (!Directory.Exists(this.outputPath))
            {
                try
                {
                    // If creation throws, the path falls back to Output under the current
                    // directory. That fallback folder is not created here.
                    Directory.CreateDirectory(this.outputPath);
                }
                catch (Exception)
                {
                    this.outputPath = Path.Combine(Directory.GetCurrentDirectory(), "Output");
                }
            }

            // A trailing backslash would sit just before the closing quote that GetQuotedString
            // adds. Windows command-line parsing reads backslash-quote as an escaped quote, which
            // would break the "-o" argument.
            if (this.outputPath.EndsWith("\\"))
            {
                this.outputPath = this.outputPath.Substring(0, this.outputPath.Length - 1);
            }

            this.mipmapsCount = MySettingsProvider.Instance.Active.MipmapsCount;

            // GetJobFiles reads allFiles[0], so an empty file list throws here.
            this.suffixFiles = GetJobFiles(textureConfig, allFiles, out this.fileBasename);
            // Both names share the stem basename + Suffix. Example: with first file
            // "rock_diff.png" and texture Suffix "packed", the base is "rock_", giving
            // "rock_packed.tiff" and "rock_packed.dds".
            this.preOutputFile = this.fileBasename + (textureConfig.Suffix) + ".tiff";
            this.OutputFile = this.fileBasename + textureConfig.Suffix + ".dds";
        }

        /// <summary>
        /// Assigns the files to the TextureConfig streams
        /// and retrieves their base path for the name.
        /// </summary>
        /// <param name="texture">TextureToJobObj</param>
        /// <param name="allFiles">AllFilesInWorkspace</param>
        /// <param name="fileBasename">Resultant base name for the texture in output</param>
        private static Dictionary<string, string> GetJobFiles(TextureConfig texture, List<string> allFiles, out string fileBasename)
        {
            // The first file alone decides the base name for the whole group.
            var texturePath = Path.GetFileName(allFiles[0]);

            if (texture.Suffix != string.Empty)
            {
                // Drops everything after the last underscore and keeps the underscore.
                // "rock_diff.png" loses "diff.png" (8 of 13 characters) and yields "rock_". A name
                // with no underscore yields an empty base.
                fileBasename = texturePath.Substring(0, (texturePath.Length - texturePath.Split('_').Last().Length));
            }
            else
            {
                fileBasename = Path.GetFileNameWithoutExtension(texturePath);
            }

            var result = new Dictionary<string, string>();

            foreach (var streamConfig in texture.Streams)
            {
                var suffixFile = string.Empty;
                foreach (var file in allFiles)
                {
                    // A stream with an empty suffix takes the first file in the list. Otherwise
                    // the file name without extension must equal base + suffix exactly, with
                    // case-sensitive comparison.
                    if (streamConfig.Suffix == string.Empty || Path.GetFileNameWithoutExtension(file) == fileBasename + streamConfig.Suffix)
                    {
                        suffixFile = file;
                        break;
                    }
                }

                // A stream with no matching file gets an empty string, and the channel lookup
                // later treats that as "use the default value".
                result[streamConfig.Suffix] = suffixFile;
            }

            return result;
        }

        /// <summary>
        /// Returns at once: packing runs on a separate thread, and all later steps are driven by
        /// callbacks.
        /// </summary>
        public void Start()
        {
            SendStatusMessage("##### [" + GetTime() + "] Starting " + OutputFile + " job #####");
            this.currentStatus = Status.CheckingFiles;
            this.currentFileIndex = 0;
            this.StartChannelPacking();
        }

        #region Channel Packing

        /// <summary>
        /// Checks are ordered. Any stream without a channel gives Error. Otherwise any RGB stream
        /// gives RGB mode even if other channels are present, then any grayscale stream gives
        /// Grayscale. Only when neither exists are the streams packed as separate R/G/B/A.
        /// </summary>
        private ChannelPackingMode GetChannelPackingMode()
        {
            if (this.textureConfiguration.Streams.Count(s => string.IsNullOrEmpty(s.Channel)) > 0)
            {
                return ChannelPackingMode.Error;
            }

            if (this.textureConfiguration.Streams.Count(s => s.Channel == StreamConfig.CHANNEL_RGB) > 0)
            {
                return ChannelPackingMode.RGB;
            }

            if (this.textureConfiguration.Streams.Count(s => s.Channel == StreamConfig.CHANNEL_GRAYSCALE) > 0)
            {
                return ChannelPackingMode.Grayscale;
            }

            return ChannelPackingMode.MultipleChannel;
        }

        /// <summary>
        /// Reports the lookup error through ErrorMessage and returns null. Callers read null as
        /// failure, an empty string as "use the default value", and any other string as a file
        /// path.
        /// </summary>
        private string GetFileFromStreamChannel(string channel, out StreamConfig streamConfig)
        {
            string error;
            string result = this.GetFileFromStreamChannel(this.textureConfiguration, channel, out streamConfig, out error);

            if (result == null)
            {
                SendErrorMessage(error);
                return null;
            }
            else
            {
                return result;
            }
        }

        private string GetFileFromStreamChannel(TextureConfig texture, string channel, out StreamConfig streamConfig, out string error)
        {
            return GetFileFromStreamChannel(texture, this.suffixFiles, channel, out streamConfig, out error);
        }

        /// <summary>
        /// Lets code outside a job resolve the file for a channel straight from a raw file list, by
        /// rebuilding the suffix map for that configuration.
        /// </summary>
        public static string GetFileFromStreamChannel(TextureConfig texture, List<string> allFiles, string channel, out StreamConfig streamConfig, out string error)
        {
            string basename;
            var jobFiles = GetJobFiles(texture, allFiles, out basename);
            return GetFileFromStreamChannel(texture, jobFiles, channel, out streamConfig, out error);
        }

        /// <summary>
        /// Returns the path when exactly one stream of the channel has a matched file. When no file
        /// matched, it returns an empty string and sets streamConfig to the first stream carrying a
        /// DefaultValue. It returns null with an error when two or more streams have files, or when
        /// there is neither a file nor a default.
        /// </summary>
        private static string GetFileFromStreamChannel(TextureConfig texture, Dictionary<string, string> suffixFiles, string channel, out StreamConfig streamConfig, out string error)
        {
            streamConfig = null;
            error = null;
            var result = string.Empty;
            var channelStreams = texture.Streams.Where(s => s.Channel == channel).ToList();

            foreach (var config in channelStreams)
            {
                // The indexer needs every stream suffix to be a key, which holds when the map was
                // built by GetJobFiles from the same stream list.
                if (!string.IsNullOrEmpty(suffixFiles[config.Suffix]))
                {
                    if (string.IsNullOrEmpty(result))
                    {
                        streamConfig = config;
                        result = suffixFiles[config.Suffix];
                    }
                    else
                    {
                        error = "ERROR during GetFileFromStreamChannel: there is multiple " + channel + " channel files!";
                        return null;
                    }
                }
            }

            // Used only when no file matched. A matched file always wins over a default value.
            var defaultConfig = channelStreams.FirstOrDefault(s => s.DefaultValue != null);

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            if (defaultConfig != null)
            {
                streamConfig = defaultConfig;
                return string.Empty;
            }

            error = "ERROR during GetFileFromStreamChannel: inexistent " + channel + " channel file!";
            return null;
        }

        /// <summary>
        /// Working record for one output channel in multiple-channel mode. An empty FileName means
        /// the image is built from the default value.
        /// </summary>
        private class SingleStream
        {
            public string Channel { get; set; }

            public string FileName { get; set; }

            public Mat Image { get; set; }

            public StreamConfig StreamConfig { get; set; }
        }

        /// <summary>
        /// First() throws if no stream of the channel has a default. Callers reach this only after
        /// the lookup returned an empty string, and the lookup does that only when such a stream
        /// exists.
        /// </summary>
        private string GetDefaultValue(string channel)
        {
            // Uses the first stream of the channel that carries a default value, as the lookup does.
            return this.textureConfiguration.Streams.Where(s => s.Channel == channel && s.DefaultValue != null).ToList().First().DefaultValue;
        }

        /// <summary>
        /// Replaces the caller's Mat through ref with a resized copy, using the interpolation from
        /// settings. The zero scale factors make OpenCV size the result from the target size alone.
        /// </summary>
        private void CheckSize(ref Mat stream, Size size, string channel)
        {
            if (stream.Size() != size)
            {
                SendVerboseMessage("Resizing channel: " + channel);
                stream = stream.Resize(size, 0, 0, MySettingsProvider.Instance.Active.ResizeInterpolationInternal);
            }
        }

        /// <summary>
        /// The default value text must parse as an integer, or int.Parse throws; callers' try
        /// blocks catch that. The result is a single 8-bit channel filled with that value at the
        /// given size.
        /// </summary>
        private Mat CreateMat(Size size, string channel)
        {
            var defaultValue = int.Parse(GetDefaultValue(channel));
            SendVerboseMessage("Channel " + channel + " using default value: " + defaultValue);
            return new Mat(size, MatType.CV_8UC1, new Scalar(defaultValue));
        }

        #endregion Channel Packing

        #region Execution

        /// <summary>
        /// Runs packing on a new thread. That thread then raises the events and calls UpdateStatus.
        /// </summary>
        private void StartChannelPacking()
        {
            this.currentStatus = Status.ChannelPacking;
            new Thread(ChannelPacking).Start();
        }

        /// <summary>
        /// On failure this returns without calling UpdateStatus, so the job stops there and
        /// Finished is not raised.
        /// </summary>
        private void ChannelPacking()
        {
            var mode = GetChannelPackingMode();

            if (mode == ChannelPackingMode.Error)
            {
                SendErrorMessage("ERROR during ChannelPacking: there is an invalid channel value!");
                return;
            }

            SendVerboseMessage("ChannelPacking Mode: " + mode);

            if (mode == ChannelPackingMode.RGB)
            {
                if (!ExecuteRGBMode()) return;
            }

            if (mode == ChannelPackingMode.Grayscale)
            {
                if (!ExecuteGrayscaleMode()) return;
            }

            if (mode == ChannelPackingMode.MultipleChannel)
            {
                if (!ExecuteMultipleChannelsMode()) return;
            }

            UpdateStatus();
        }

        /// <summary>
        /// Runs after packing and again when texconv exits. It advances only if the file the
        /// current step should have produced exists.
        /// </summary>
        private void UpdateStatus()
        {
            SendVerboseMessage("*** UpdateStatus - current: " + this.currentStatus.ToString() + "***");

            if (!CheckResult(this.currentStatus))
            {
                // Stop the execution if necessary files don't exist.
                SendErrorMessage("Fatal Error! Status: " + this.currentStatus);
                return;
            }

            switch (this.currentStatus)
            {
                case Status.CheckingFiles:
                    StartChannelPacking();
                    break;

                case Status.ChannelPacking:
                    this.currentStatus = Status.Compressing;
                    CompressTexture();
                    break;

                case Status.Compressing:
                    FinishJob();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// ChannelPacking needs the TIFF in the temp folder. Compressing needs the DDS named
        /// OutputFile in the output folder, and that name shares its stem with the TIFF, which is
        /// how texconv names its converted file.
        /// </summary>
        private bool CheckResult(Status status)
        {
            switch (status)
            {
                case Status.ChannelPacking:
                    return File.Exists(Path.Combine(MySettingsProvider.Instance.Active.TempFolderPath, this.preOutputFile));
                case Status.Compressing:
                    return File.Exists(Path.Combine(this.outputPath, this.OutputFile));
                default:
                    return true;
            }
        }

        /// <summary>
        /// An RGB stream cannot come from a default value. An empty path, like a null one, makes
        /// this mode fail. Alpha may be either a file or a default.
        /// </summary>
        private bool ExecuteRGBMode()
        {
            StreamConfig configRGB;
            var rgbPath = GetFileFromStreamChannel(StreamConfig.CHANNEL_RGB, out configRGB);
            if (string.IsNullOrEmpty(rgbPath))
            {
                return false;
            }

            StreamConfig configA;
            var aPath = GetFileFromStreamChannel(StreamConfig.CHANNEL_A, out configA);
            // Checks for the premultiplication mask before any image is loaded, so a missing mask
            // fails fast.
            if ((configRGB.PremultipliedAlpha || (configA != null && configA.PremultipliedAlpha)) && this.alphaMask == null)
            {
                SendErrorMessage("ERROR during ExecuteRGBMode: Required premultiplied alpha but no alpha mask texture is explicity set!");
                return false;
            }

            if (configRGB.Dilate || (configA != null && configA.Dilate))
            {
                if (dilationAlphamaskImage == null)
                {
                    SendErrorMessage("ERROR during ExecuteRGBMode: Set to dilate a channel but no dilation alpha mask texture is explicity set!");
                    return false;
                }
            }

            try
            {
                // Loaded as a three-channel 8-bit image in OpenCV's BGR order.
                Mat rgb = new Mat(rgbPath, ImreadModes.Color);

                if (configRGB.PremultipliedAlpha)
                {
                    PixelUtils.PremultiplyAlphaRGB(rgb, configRGB.LinearSpace, this.alphaMask);
                }

                // Set to the input size first so that a defaulted alpha is created at the same
                // size as the RGB image, before resizing.
                outputTextureSize = new Size(rgb.Size().Width, rgb.Size().Height);

                Mat a;

                if (aPath == string.Empty)
                {
                    a = CreateMat(outputTextureSize, StreamConfig.CHANNEL_A);
                }
                else
                {
                    a = PixelUtils.CreateSingleChannel(aPath, configA.SourceChannel);
                }

                if (configA.PremultipliedAlpha)
                {
                    PixelUtils.PremultiplyAlphaSingleChannel(a, configA.LinearSpace, this.alphaMask);
                }

                if (configRGB.Dilate)
                {
                    DilateChannel(rgb, rgbPath);
                }

                if (configA != null && configA.Dilate)
                {
                    DilateChannel(a, aPath);
                }

                // Get the output size after resize if enabled.
                int divisor = 1;
                // Half takes priority over Quarter if both are set. Integer division truncates:
                // 1024x512 with Quarter gives 256x128, and 1023 with Half gives 511.
                if (textureConfiguration.ResizeModeHalf)
                {
                    divisor = 2;
                }
                else if (textureConfiguration.ResizeModeQuarter)
                {
                    divisor = 4;
                }
                outputTextureSize = new Size(rgb.Size().Width / divisor, rgb.Size().Height / divisor);

                // Explicit width and height then override each dimension separately. Example: Half
                // on 1024x1024 with Width "300" and no Height gives 300x512.
                if (textureConfiguration.ResizeModeInput)
                {
                    if (width != null)
                    {
                        outputTextureSize.Width = width.Value;
                    }
                    if (height != null)
                    {
                        outputTextureSize.Height = height.Value;
                    }
                }

                // Both inputs must match the output size, because MixChannels copies pixel for
                // pixel.
                CheckSize(ref rgb, outputTextureSize, StreamConfig.CHANNEL_RGB);
                CheckSize(ref a, outputTextureSize, StreamConfig.CHANNEL_A);

                // Convert the streams to output color-space.
                ConvertToOutputSpace(configRGB, rgb);
                ConvertToOutputSpace(configA, a);

                Mat output = new Mat(outputTextureSize, MatType.CV_8UC4);
                Mat[] inputs = new Mat[] { rgb, a };
                Mat[] outputs = new Mat[] { output };
                // Input channels are numbered across both Mats (rgb 0 to 2, alpha 3). Each pair
                // copies source to destination unchanged, keeping the BGR order and putting alpha
                // in channel 3.
                int[] mixChannels = new int[] { 0, 0, 1, 1, 2, 2, 3, 3 };
                Cv2.MixChannels(inputs, outputs, mixChannels);

                // The .tiff extension selects the format. CheckResult looks for this exact file
                // before compression.
                output.SaveImage(Path.Combine(MySettingsProvider.Instance.Active.TempFolderPath, this.preOutputFile));
            }
            catch (Exception e)
            {
                SendErrorMessage("ERROR during ExecuteRGBMode: " + e.Message);
                return false;
            }

            return true;
        }

        private bool ExecuteMultipleChannelsMode()
        {
            // This fixed R, G, B, A order fixes the input indices 0 to 3 used by the channel
            // mapping further down.
            var streams = new List<SingleStream> {
                new SingleStream {Channel = StreamConfig.CHANNEL_R},
                new SingleStream {Channel = StreamConfig.CHANNEL_G},
                new SingleStream {Channel = StreamConfig.CHANNEL_B},
                new SingleStream {Channel = StreamConfig.CHANNEL_A}
            };

            foreach (var stream in streams)
            {
                StreamConfig streamConfig;
                // Null means the lookup already reported an error. An empty string means the
                // channel will be filled from its default value.
                stream.FileName = GetFileFromStreamChannel(stream.Channel, out streamConfig);

                if (stream.FileName == null)
                {
                    return false;
                }

                if ((streamConfig != null && streamConfig.PremultipliedAlpha) && this.alphaMask == null)
                {
                    SendErrorMessage("ERROR during ExecuteMultipleChannel: Required premultiplied alpha but no alpha mask texture is explicity set!");
                    return false;
                }

                if ((streamConfig != null && streamConfig.Dilate) && dilationAlphamaskImage == null)
                {
                    SendErrorMessage("ERROR during ExecuteMultipleChannel: Set to dilate a channel but no dilation alpha mask texture is explicity set!");
                    return false;
                }

                stream.StreamConfig = streamConfig;
            }

            try
            {
                // Starts from the alpha mask size if there is one. Each loaded file then
                // overwrites it, so the last loaded channel in R, G, B, A order sets the size.
                // Example: a 512 R file and a 1024 A file give 1024, and R is scaled up later.
                Size? imageSize = null;
                bool samePathNotFound = true;
                if (this.alphaMask != null)
                {
                    imageSize = this.alphaMask.Size();
                }
                foreach (var stream in streams)
                {
                    if (stream.FileName != string.Empty)
                    {
                        stream.Image = PixelUtils.CreateSingleChannel(stream.FileName, stream.StreamConfig.SourceChannel);
                        if (stream.StreamConfig.PremultipliedAlpha)
                        {
                            PixelUtils.PremultiplyAlphaSingleChannel(stream.Image, stream.StreamConfig.LinearSpace, this.alphaMask);
                        }
                        imageSize = stream.Image.Size();
                        samePathNotFound = false;
                    }
                }

                // When no channel has a file and GenerateDefaults is off, this returns without
                // sending an error.
                if (samePathNotFound && !MySettingsProvider.Instance.LocalSettings.GenerateDefaults)
                {
                    return false;
                }

                foreach (var stream in streams)
                {
                    if (stream.Image == null)
                    {
                        // With no file and no alpha mask, defaults can be built only when both the
                        // explicit width and height are set.
                        if (imageSize == null)
                        {
                            if (this.width != null && this.height != null)
                            {
                                stream.Image = CreateMat(new Size(this.width.Value, this.height.Value), stream.Channel);
                            }
                            else
                            {
                                SendErrorMessage("ERROR during ExecuteMultipleChannel: Default size of the image cannot be determined (No textures find, explicit size not specified).");
                                return false;
                            }
                        }
                        else
                        {
                            stream.Image = CreateMat(imageSize.Value, stream.Channel);
                        }
                        // Defaulted channels are premultiplied like loaded ones.
                        if (stream.StreamConfig.PremultipliedAlpha)
                        {
                            PixelUtils.PremultiplyAlphaSingleChannel(stream.Image, stream.StreamConfig.LinearSpace, this.alphaMask);
                        }
                    }
                }

                foreach (var stream in streams)
                {
                    if (stream.StreamConfig.Dilate)
                    {
                        // For a defaulted channel, FileName is empty and is passed as the image
                        // name.
                        DilateChannel(stream.Image, stream.FileName);
                    }
                }

                // imageSize is null only when there is no alpha mask and no file. Then only Input
                // resize mode, without Half or Quarter and with both explicit dimensions, gives a
                // usable size.
                if (imageSize == null)
                {
                    if (textureConfiguration.ResizeModeInput && !textureConfiguration.ResizeModeHalf && !textureConfiguration.ResizeModeQuarter && this.width != null && this.height != null)
                    {
                        this.outputTextureSize = new Size(this.width.Value, this.height.Value);
                    }
                    else
                    {
                        SendErrorMessage("ERROR during ExecuteMultipleChannelsMode: there is no width/height available!");
                        return false;
                    }
                }
                else
                {
                    // Get the output size after resize if enabled.
                    int divisor = 1;
                    if (textureConfiguration.ResizeModeHalf)
                    {
                        divisor = 2;
                    }
                    else if (textureConfiguration.ResizeModeQuarter)
                    {
                        divisor = 4;
                    }
                    this.outputTextureSize = new Size(imageSize.Value.Width / divisor, imageSize.Value.Height / divisor);

                    if (textureConfiguration.ResizeModeInput)
                    {
                        if (width != null)
                        {
                            outputTextureSize.Width = width.Value;
                        }
                        if (height != null)
                        {
                            outputTextureSize.Height = height.Value;
                        }
                    }
                }

                foreach (var stream in streams)
                {
                    var image = stream.Image;
                    // The image is copied to a local first because a property cannot be passed by
                    // ref.
                    CheckSize(ref image, this.outputTextureSize, stream.Channel);
                    stream.Image = image;
                }

                // Convert the streams to output color-space.
                foreach (var stream in streams)
                {
                    var image = stream.Image;
                    var streamConfig = stream.StreamConfig;
                    ConvertToOutputSpace(streamConfig, image);
                }

                Mat output = new Mat(this.outputTextureSize, MatType.CV_8UC4);
                Mat[] inputs = streams.Select(s => s.Image).ToArray();
                Mat[] outputs = new Mat[] { output };
                // Pairs are (source, destination): R goes to output channel 2, G to 1, B to 0 and
                // A to 3. This is the BGRA order OpenCV writes, so the saved file reads as R, G,
                // B, A.
                int[] mixChannels = new int[] { 0, 2, 1, 1, 2, 0, 3, 3 };

                Cv2.MixChannels(inputs, outputs, mixChannels);

                output.SaveImage(Path.Combine(MySettingsProvider.Instance.Active.TempFolderPath, this.preOutputFile));
            }
            catch (Exception e)
            {
                SendErrorMessage("ERROR during ExecuteMultipleChannelsMode: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Produces a single-channel TIFF with no alpha. The grayscale stream must come from a
        /// file, because a default-only lookup returns an empty string, which fails here.
        /// </summary>
        private bool ExecuteGrayscaleMode()
        {
            StreamConfig streamConfig;

            string grayscale = GetFileFromStreamChannel(StreamConfig.CHANNEL_GRAYSCALE, out streamConfig);

            if (string.IsNullOrEmpty(grayscale))
            {
                return false;
            }

            if (streamConfig.PremultipliedAlpha && this.alphaMask == null)
            {
                SendErrorMessage("ERROR during ExecuteGrayscaleMode: Required premultiplied alpha but no alpha mask texture is explicity set!");
                return false;
            }

            if (streamConfig.Dilate && dilationAlphamaskImage == null)
            {
                SendErrorMessage("ERROR during ExecuteGrayscaleMode: Set to dilate a channel but no dilation alpha mask texture is explicity set!");
                return false;
            }

            try
            {
                // Grayscale mode loads one 8-bit channel and converts colour files to gray on
                // load.
                Mat output = new Mat(grayscale, ImreadModes.Grayscale);

                if (streamConfig.PremultipliedAlpha)
                {
                    PixelUtils.PremultiplyAlphaSingleChannel(output, streamConfig.LinearSpace, this.alphaMask);
                }

                if (streamConfig.Dilate)
                {
                    DilateChannel(output, grayscale);
                }

                // Get the output size after resize if enabled.
                int divisor = 1;
                if (textureConfiguration.ResizeModeHalf)
                {
                    divisor = 2;
                }
                else if (textureConfiguration.ResizeModeQuarter)
                {
                    divisor = 4;
                }
                this.outputTextureSize = new Size(output.Size().Width / divisor, output.Size().Height / divisor);

                if (textureConfiguration.ResizeModeInput)
                {
                    if (width != null)
                    {
                        outputTextureSize.Width = width.Value;
                    }
                    if (height != null)
                    {
                        outputTextureSize.Height = height.Value;
                    }
                }

                CheckSize(ref output, this.outputTextureSize, StreamConfig.CHANNEL_GRAYSCALE);

                // Convert the stream to output color-space.
                ConvertToOutputSpace(streamConfig, output);

                output.SaveImage(Path.Combine(MySettingsProvider.Instance.Active.TempFolderPath, this.preOutputFile));
            }
            catch (Exception e)
            {
                SendErrorMessage("ERROR during ExecuteGrayscaleMode: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the channel to a Bitmap, runs dilation with the shared mask (alpha read as
        /// grayscale), then copies the same bitmap back into the caller's Mat. The Mat object is
        /// reused, so no ref is needed.
        /// </summary>
        private void DilateChannel(Mat channel, string filename)
        {
            Bitmap bitmap = BitmapConverter.ToBitmap(channel);

            this.dilation.StartDilation(new DilationForm.Data.DilationData[] {new DilationForm.Data.DilationData() {
                AlphaMaskImage = this.dilationAlphamaskImage,
                IsAlphaInGrayscale = true,
                Image = bitmap,
                ImageName = filename,
                FilePath = null
            }});

            BitmapConverter.ToMat(bitmap, channel);
        }

        /// <summary>
        /// Colour and grayscale streams are converted only when their space differs from the target
        /// format. A linear source going into an sRGB format is converted to sRGB; an sRGB source
        /// going into a linear format is made linear. An alpha stream is made linear whenever it is
        /// not marked linear, whatever the target format.
        /// </summary>
        private void ConvertToOutputSpace(StreamConfig streamConfig, Mat mat)
        {
            if (mat == null) return;

            if (streamConfig.Channel != StreamConfig.CHANNEL_A)
            {
                if (streamConfig.LinearSpace)
                {
                    if (!textureConfiguration.IsLinearFormat)
                    {
                        PixelUtils.ConvertToSRGB(mat);
                    }
                }
                else
                {
                    if (textureConfiguration.IsLinearFormat)
                    {
                        PixelUtils.ConvertToLinearRGB(mat);
                    }
                }
            }
            else
            {
                if (!streamConfig.LinearSpace)
                {
                    PixelUtils.ConvertToLinearRGB(mat);
                }
            }
        }

        /// <summary>
        /// Builds the texconv argument string and starts the process. Process_Exited then calls
        /// UpdateStatus, which checks for the DDS and finishes the job.
        /// </summary>
        private void CompressTexture()
        {
            SendVerboseMessage("*** CompressTexture ***");

            this.currentStatus = Status.Compressing;

            var command = new StringBuilder("-nologo ");
            // The mip count is capped by the largest output dimension. Example: setting 12 with
            // 1024x512 output gives GetMaxMipmapsCount(1024) = 11, so "-m 11".
            if (mipmapsCount > 1)
            {
                var textureMaxSize = Math.Max(outputTextureSize.Width, outputTextureSize.Height);
                command.Append(" -m " + Math.Min(mipmapsCount, GetMaxMipmapsCount(textureMaxSize)));
                // Asks texconv to build the alpha mip levels separately from the colour channels.
                command.Append(" -sepalpha");
            }
            else
            {
                // A setting of 1 or less produces only the base level.
                command.Append(" -m 1");
            }
            command.Append(" -f " + textureConfiguration.CompressInternalFormat);
            if (filteringMethod != ImageFilteringMethod.DEFAULT)
            {
                command.Append(" -if ").Append(filteringMethod);
            }
            // Non-linear formats add "-srgb" so texconv treats the data as sRGB.
            if (!textureConfiguration.IsLinearFormat)
            {
                command.AppendFormat(" -srgb");
            }
            command.Append(" -timing");
            command.Append(" -o " + this.GetQuotedString(this.outputPath));
            // "-y" lets texconv overwrite an existing DDS, so a rerun replaces the file
            // CheckResult looks for.
            command.Append(" -y");
            command.Append(" " + this.GetQuotedString(Path.Combine(MySettingsProvider.Instance.Active.TempFolderPath, this.preOutputFile)));

            var fileName = @"Tools\texconv.exe";

            // stdout lines are filtered by content, stderr lines become status messages, and the
            // exit callback advances the job.
            var helper = new ProcessHelper(SendVerboseMessage, Process_OutputDataReceived, Process_ErrorDataReceived, Process_Exited);
            helper.StartProcess(fileName, command.ToString(), this.workingDirectory);
        }

        /// <summary>
        /// Copied from MipLevel() in <see href="https://directxtex.codeplex.com/SourceControl/latest#DirectXTex/DirectXTexCompress.cpp"/>.
        /// </summary>
        public static int GetMaxMipmapsCount(int size)
        {
            int st = 0;
            int level = 0;

            while (true)
            {
                // Read before the size check so that the final 1 left after shifting does not set
                // st.
                bool low_bit = (size & 0x1) == 0x1;

                if (size <= 1)
                    break;

                if (low_bit)
                    st = 1;

                ++level;
                size >>= 1;
            }

            return (1 + level + st);
        }

        /// <summary>
        /// Raises Finished with null event args.
        /// </summary>
        private void FinishJob()
        {
            SendStatusMessage("##### [" + GetTime() + "] Finished job #####");

            if (this.Finished != null)
            {
                this.Finished(this, null);
            }
        }

        #endregion Execution

        #region Tools

        /// <summary>
        /// Wraps the path in double quotes so that a path containing spaces stays one argument.
        /// </summary>
        private string GetQuotedString(string str)
        {
            return "\"" + str + "\"";
        }

        private string GetTime()
        {
            // "hh" is a 12-hour clock with no AM/PM marker.
            return DateTime.Now.ToString("hh:mm:ss");
        }

        private enum ChannelPackingMode
        {
            Error,
            RGB,
            MultipleChannel,
            Grayscale
        }

        /// <summary>
        /// Records the pipeline step that UpdateStatus advances from.
        /// </summary>
        private enum Status
        {
            CheckingFiles,
            ChannelPacking,
            Compressing
        }

        #region SendMessages

        /// <summary>
        /// Each sender raises its event only when it has subscribers, on whichever thread calls it:
        /// the packing thread or a process callback.
        /// </summary>
        private void SendErrorMessage(string message)
        {
            if (this.ErrorMessage != null)
            {
                this.ErrorMessage(this, new NewMessageEventArgs { Content = message });
            }
        }

        private void SendStatusMessage(string message)
        {
            if (this.StatusMessage != null)
            {
                this.StatusMessage(this, new NewMessageEventArgs { Content = message });
            }
        }

        private void SendVerboseMessage(string message)
        {
            if (this.VerboseMessage != null)
            {
                this.VerboseMessage(this, new NewMessageEventArgs { Content = message });
            }
        }

        #endregion SendMessages

        #region Process

        /// <summary>
        /// Closes the process, then advances. After compression this checks for the DDS and raises
        /// Finished.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            var process = sender as Process;

            process.Close();

            UpdateStatus();
        }

        /// <summary>
        /// Every non-empty stderr line from texconv is forwarded as a status message.
        /// </summary>
        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                SendStatusMessage(e.Data);
            }
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                // Lines containing "error:" or "failed ", in any case, are promoted to status
                // messages; all other lines stay verbose.
                if (e.Data.ToLower().Contains("error:") || e.Data.ToLower().Contains("failed "))
                {
                    SendStatusMessage(e.Data);
                }
                else
                {
                    SendVerboseMessage(e.Data);
                }
            }
        }

        #endregion Process

        #endregion Tools
    }
}
