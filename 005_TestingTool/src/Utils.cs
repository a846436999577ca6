/*
 * Static helpers and shared state for a game test runner. CopyScreenshots moves the game's new
 * screenshots into a test case folder as numbered last-run images. CompareTestCase then scores
 * each one against the reference image of the same index, counting only pixels under a white mask,
 * through PercentageDifference, and CopyResult promotes the last-run images to references. Stats
 * files and save game XML (CompareDocs, with integer and double tolerances) are also checked
 * last-run against reference, while other methods filter text by ignore rules, copy saves and
 * logs, set the SyncRendering flag in config files, and report game process state. Thresholds and
 * flags are static fields read from the user settings when the class initializes, and most paths
 * are derived from the GameAppName and TestDedicated settings under the roaming application data
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TestingTool.Properties;
using Microsoft.Win32;
using System.Xml.Linq;

namespace TestingTool
{
    /**
     * Utils class that stores static methods for TestingTool program
     * */
    class Utils
    {

        public static Process Process;
        /// <summary>
        /// Dedicated server process that WriteInputTask keeps writing to; that loop stops once this
        /// is null or the process has exited.
        /// </summary>
        public static Process ProcessDedicated;
        /// <summary>
        /// While set, CheckTestRunning refuses to start another test and shows a wait message,
        /// whatever the other flags and processes say.
        /// </summary>
        public static bool ProcessExited = false;
        /// <summary>
        /// Fallback used by GetAppID when no steam_appid.txt is found, keyed by the GameAppName
        /// setting; any other game name makes that lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> appIdDictionary = new Dictionary<string, string>
    {
        { "SpaceEngineers", "244850" },
        { "MedievalEngineers", "333950" }
    };
        public static bool IsAutomaticRun = false;
        /// <summary>
        /// Read by CheckTestRunning together with the presence of a game process to decide whether
        /// a new run may start; CheckTestRunning clears it when it is set but no game process
        /// exists.
        /// </summary>
        public static bool IsTestRunning = false;
        public static bool AbortTests = false;
        /// <summary>
        /// These thresholds and switches are copied from the user settings once, when the class is
        /// first initialized, so later changes to Settings.Default only take effect where these
        /// fields are assigned again. PixelComparisonThreshold and ImageComparisonThreshold feed
        /// CompareTestCase, and StatsComparisonThreshold feeds CompareTestCaseStats.
        /// </summary>
        public static decimal PixelComparisonThreshold = Settings.Default.PixelComparisonThresholdUser;
        public static decimal ImageComparisonThreshold = Settings.Default.ImageComparisonThresholdUser;
        public static decimal NumericComparisonThreshold = Settings.Default.NumericComparisonThresholdUser;
        public static decimal IntegerComparisonThreshold = Settings.Default.IntegerComparisonThresholdUser;
        public static decimal StatsComparisonThreshold = Settings.Default.StatsComparisonThresholdUser;
        public static bool IgnoreBooleanValues = Settings.Default.IgonreBooleanCheck;
        public static bool EnableGameLogicCheck = Settings.Default.EnableSavesCheck;
        public static bool SynchronizedRendering = Settings.Default.SynchronizedRendering;
        public static bool VideoRecord = Settings.Default.VideoRecord;
        /// <summary>
        /// Set by CompareTestCase to the score of each image pair it compares, so after it returns
        /// this holds the score of the pair that failed, or of the last pair when all passed; it
        /// keeps its previous value when no pair exists.
        /// </summary>
        public static double CurrentComparisonResult = 0;
        private static Bitmap m_currentMask;
        /// <summary>
        /// XML Schema instance namespace, combined with "type" in CompareDocs to read xsi:type
        /// attributes by their full XName.
        /// </summary>
        private static XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        #region Comparison functionalities
        /**
         * Compare images for certain test case in TestCases folder
         * */
        public static bool CompareTestCase(string name)
        {

            // The image tolerance bounds the fraction of all pixels allowed to differ; the pixel
            // tolerance bounds the per-pixel color distance from ColorPercentage before a pixel
            // counts as different.
            double imageTolerance = (double)ImageComparisonThreshold;
            double pixelTolerance = (double)PixelComparisonThreshold;
            // A case recorded with synchronized rendering is expected to reproduce frames exactly,
            // so both tolerances drop to zero and any pixel difference fails the comparison. This
            // throws if the case folder has no copy of the game's config.
            if (CheckSyncRenderingFromCfg(Path.Combine(TestCasesDir, name, Settings.Default.GameAppName + ".cfg")))
            {
                imageTolerance = 0;
                pixelTolerance = 0;
            }

            // Pairs are taken by index from 0 while both the last-run image and the reference
            // image of that index exist, so the loop stops at the first gap in either set and
            // extra images in one set are never compared. With no pair at index 0 the method
            // returns true.
            for (int i = 0; GetNewTestResultPath(name,i) != null && GetCurrentTestResultPath(name,i) != null; i++)
            {
                Bitmap imageNew, imageOld, maskImage;
                using (var imageStream = new FileStream(GetNewTestResultPath(name,i), FileMode.Open, FileAccess.Read))
                {
                    imageNew = (Bitmap)Image.FromStream(imageStream);
                }
                using (var imageStream = new FileStream(GetCurrentTestResultPath(name,i), FileMode.Open, FileAccess.Read))
                {
                    imageOld = (Bitmap)Image.FromStream(imageStream);
                }
                // The mask is read from a masks folder under the working directory, named by the
                // SelectedMask setting, and is loaded again for every pair.
                using (var imageStream = new FileStream(Path.Combine("masks", Settings.Default.SelectedMask + ".png"), FileMode.Open, FileAccess.Read))
                {
                    maskImage = (Bitmap)Image.FromStream(imageStream);
                }


                // When sizes differ, the image with more pixels is scaled down to the other one's
                // size. For example a 1920x1080 last-run image against a 1280x720 reference is
                // scaled to 1280x720; when both areas are equal, as with 1000x500 against
                // 500x1000, the reference is scaled to the last-run image's size.
                if (imageNew.Height != imageOld.Height || imageNew.Width != imageOld.Width)
                {

                    if (imageNew.Height * imageNew.Width > imageOld.Height * imageOld.Width)
                    {
                        imageNew = new Bitmap(imageNew, new Size(imageOld.Width, imageOld.Height));
                    }
                    else
                    {
                        imageOld = new Bitmap(imageOld, new Size(imageNew.Width, imageNew.Height));
                    }
                }

                // The mask is stretched to the same size so PercentageDifference can index all
                // three color arrays with the same x and y.
                maskImage = new Bitmap(maskImage, new Size(imageOld.Width, imageOld.Height));

                CurrentComparisonResult = PercentageDifference(imageNew, imageOld, maskImage, pixelTolerance);

                // The first pair whose score exceeds the tolerance ends the comparison with false;
                // later pairs are not examined.
                if (CurrentComparisonResult > imageTolerance)
                {
                    return false;
                }

            }


            return true;
        }
        /**
         * Compare stats between new test and the test case
         * */
        public static bool CompareTestCaseStats(string name, out string info)
        {
            // Returns true with empty info when either stats file is missing or the last-run file
            // is empty. Each file has a header line of column names separated by '|' followed by
            // one line of numbers per sample, also '|'-separated and parsed in the invariant
            // culture, so the row "12.5|3" under the header "fps|draws" adds 12.5 to column 0 and
            // 3 to column 1.
            bool result = true;
            info = "";
            string testCasePath = Path.Combine(TestCasesDir, name);
            if (File.Exists(Path.Combine(testCasePath, "stats_" + Settings.Default.LastTestRunResultFilename + ".txt")) && File.Exists(Path.Combine(testCasePath, "stats_" + Settings.Default.TestResultFilename + ".txt")))
            {
                string[] lastStats = File.ReadAllLines(Path.Combine(testCasePath, "stats_" + Settings.Default.LastTestRunResultFilename + ".txt"));
                if (lastStats.Length == 0)
                {
                    return true;
                }
                string[] statNames = lastStats[0].Split('|');
                List<List<double>> lastStatsData = new List<List<double>>(statNames.Length);

                for (int i = 0; i < statNames.Length; i++)
                {
                    lastStatsData.Add(new List<double>(lastStats.Length - 1));
                }
                // Values are stored per column: field j of each row goes into list j, so each row
                // needs no more fields than the header has names.
                for (int i = 1; i < lastStats.Length; i++)
                {
                    string[] values = lastStats[i].Split('|');
                    for (int j = 0; j < values.Length; j++)
                    {
                        lastStatsData[j].Add(double.Parse(values[j], CultureInfo.InvariantCulture));
                    }
                }



                // The reference stats (TestResultFilename) are parsed the same way; its header
                // replaces statNames, so the names written to info come from this file.
                string[] resultStats = File.ReadAllLines(Path.Combine(testCasePath, "stats_" + Settings.Default.TestResultFilename + ".txt"));
                statNames = resultStats[0].Split('|');
                List<List<double>> resultStatsData = new List<List<double>>(statNames.Length);
                for (int i = 0; i < statNames.Length; i++)
                {
                    resultStatsData.Add(new List<double>(resultStats.Length - 1));
                }
                for (int i = 1; i < resultStats.Length; i++)
                {
                    string[] values = resultStats[i].Split('|');
                    for (int j = 0; j < values.Length; j++)
                    {
                        resultStatsData[j].Add(double.Parse(values[j], CultureInfo.InvariantCulture));
                    }
                }

                List<double> avgLastStatsData = new List<double>();
                List<double> avgTestStatsData = new List<double>();
                List<double> squaresSumList = new List<double>();
                List<double> percentageDifList = new List<double>();
                // Columns are driven by the reference file and indexed into the last-run data, so
                // the last-run file needs at least as many columns.
                for (int i = 0; i < resultStatsData.Count; i++)
                {
                    double testAvg = 0;
                    double lastAvg = 0;
                    double diff = 0;

                    for (int j = 0; j < resultStatsData[i].Count; j++)
                    {
                        testAvg += resultStatsData[i][j];
                    }
                    for (int j = 0; j < lastStatsData[i].Count; j++)
                    {
                        lastAvg += lastStatsData[i][j];
                    }

                    // Squared differences are summed only over rows present in both files, then
                    // divided by the product of both row counts.
                    for (int j = 0; j < Math.Min(resultStatsData[i].Count, lastStatsData[i].Count); j++)
                    {
                        diff += (resultStatsData[i][j] - lastStatsData[i][j]) * (resultStatsData[i][j] - lastStatsData[i][j]);
                    }
                    // A column with no data rows divides zero by zero and yields NaN, which never
                    // compares greater than the threshold, so such a column passes.
                    testAvg /= resultStatsData[i].Count;
                    lastAvg /= lastStatsData[i].Count;
                    diff /= resultStatsData[i].Count * lastStatsData[i].Count;
                    avgLastStatsData.Add(testAvg);
                    avgTestStatsData.Add(lastAvg);
                    squaresSumList.Add(diff);
                    // The relative difference is measured against the reference average (testAvg,
                    // from the TestResultFilename file): a reference average of 50 and a last-run
                    // average of 45 give 5 / 50 = 0.1, which fails a threshold of 0.05 and is
                    // reported as 10%. A reference average of 0 gives Infinity when the last-run
                    // average is nonzero, which fails, and NaN when both are 0, which passes.
                    var dif = (Math.Abs(testAvg - lastAvg) / (Math.Abs(testAvg)));
                    percentageDifList.Add(dif);
                    // Every failing column is added to info and the loop continues, so one call
                    // lists all columns above the threshold.
                    if (percentageDifList[i] > (double)StatsComparisonThreshold)
                    {
                        result = false;
                        info += statNames[i] + ": result --> " + testAvg + "last test run --> " + lastAvg + " difference --> " + (dif * 100) + "%\r\n";
                    }
                }



            }

            return result;
        }
        /**
         * Replaces Stats of last test in testcase folder with the results
         * */
        public static void ReplaceStats(string caseName)
        {
            // When the last-run stats exist they overwrite the reference stats, making the latest
            // run the new baseline; when only the reference exists it is copied to the last-run
            // name so both files exist. With neither file nothing happens.
            string casePath = Path.Combine(TestCasesDir, caseName);
            string lastTestStats = Path.Combine(casePath, "stats_" + Settings.Default.LastTestRunResultFilename + ".txt");
            string currentTestStats = Path.Combine(casePath, "stats_" + Settings.Default.TestResultFilename + ".txt");
            if (File.Exists(lastTestStats))
            {
                File.Copy(lastTestStats, currentTestStats, true);
            } else if (File.Exists(currentTestStats))
            {
                File.Copy(currentTestStats, lastTestStats, true);
            }
        }
        /**
         * Calculates the image comparison score fitted to only consider pixels with pure white color in the mask to consider in the comparison
         * */
        public static double PercentageDifference(Bitmap img1, Bitmap img2, Bitmap mask, double pixelComparisonThreshold)
        {
            // All three bitmaps are read into [x, y] color arrays; img2 and the mask must be at
            // least as large as img1, which CompareTestCase ensures by resizing before calling.
            Color[,] img1Array = BitMapToColorArray(img1);
            Color[,] img2Array = BitMapToColorArray(img2);
            Color[,] maskArray = BitMapToColorArray(mask);

            var result = 0.0;

            for (int x = 0; x < img1.Width; x++)
            {
                for (int y = 0; y < img1.Height; y++)
                {
                    // A pixel counts only when its mask value is exactly opaque white and its
                    // color distance exceeds the threshold; any other mask color, including
                    // blended edge pixels that a resized mask can contain, excludes it.
                    result +=
                       maskArray[x, y].Equals(MyWhite) && ColorPercentage(img1Array[x, y], img2Array[x, y]) > pixelComparisonThreshold ? 1 : 0;
                }
            }

            // The count is divided by all pixels, not only the masked ones: 500 differing masked
            // pixels in a 100x100 image give 500 / 10000 = 0.05, whatever the size of the white
            // area.
            result /= (img1.Width) * (img2.Height);
            return result;
        }
        /// <summary>
        /// Copies every pixel into a Color array indexed [x, y] by locking the bits and reading raw
        /// memory, which needs the project to allow unsafe code. The bitmap is locked only for
        /// reading and unlocked before returning.
        /// </summary>
        public static unsafe Color[,] BitMapToColorArray(Bitmap inputMap)
        {
            Color[,] resultArray = new Color[inputMap.Width, inputMap.Height];
            BitmapData bitmapData = inputMap.LockBits(new Rectangle(0, 0, inputMap.Width, inputMap.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Pixels are locked as 32-bit ARGB, so other formats (24-bit RGB PNGs) are converted, and read
            // as 4 bytes in B, G, R, A order.
            int bytesPerPixel = 4;
            int heightInPixels = bitmapData.Height;
            int widthInBytes = bitmapData.Width * bytesPerPixel;
            byte* PtrFirstPixel = (byte*)bitmapData.Scan0;

            for (int y = 0; y < heightInPixels; y++)
            {
                // Rows can be padded, so each row begins at Scan0 plus y times Stride rather than
                // y times the width in bytes.
                byte* currentLine = PtrFirstPixel + (y * bitmapData.Stride);
                for (int x = 0; x < widthInBytes; x = x + bytesPerPixel)
                {
                    int columnIndex = x / bytesPerPixel;
                    // x steps in bytes, so x / 4 is the pixel column; the four bytes are handed to
                    // FromArgb as alpha, red, green, blue.
                    resultArray[columnIndex, y] = Color.FromArgb(currentLine[x + 3], currentLine[x + 2], currentLine[x + 1], currentLine[x]);
                }
            }
            inputMap.UnlockBits(bitmapData);
            return resultArray;
        }
        /// <summary>
        /// Builds a new bitmap of the array's width and height in the given format and writes each
        /// pixel's B, G, R and A bytes at offsets 0 to 3; that layout matches 32-bit ARGB formats,
        /// with the step per pixel taken from the format's bit size.
        /// </summary>
        public static unsafe Bitmap ColorArrayToBitmap(Color[,] ColorArray, PixelFormat format)
        {
            Bitmap mapToReturn = new Bitmap(ColorArray.GetLength(0), ColorArray.GetLength(1), format);
            BitmapData bitmapData = mapToReturn.LockBits(new Rectangle(0, 0, ColorArray.GetLength(0), ColorArray.GetLength(1)),
                ImageLockMode.WriteOnly, format);
            int bytesPerPixel = Image.GetPixelFormatSize(mapToReturn.PixelFormat) / 8;
            int heightInPixels = bitmapData.Height;
            int widthInBytes = bitmapData.Width * bytesPerPixel;
            byte* PtrFirstPixel = (byte*)bitmapData.Scan0;

            for (int y = 0; y < heightInPixels; y++)
            {
                // Same stride-based row addressing as BitMapToColorArray.
                byte* currentLine = PtrFirstPixel + (y * bitmapData.Stride);
                for (int x = 0; x < widthInBytes; x = x + bytesPerPixel)
                {
                    int columnIndex = x / bytesPerPixel;
                    currentLine[x + 3] = ColorArray[columnIndex, y].A;
                    currentLine[x + 2] = ColorArray[columnIndex, y].R;
                    currentLine[x + 1] = ColorArray[columnIndex, y].G;
                    currentLine[x] = ColorArray[columnIndex, y].B;
                }
            }
            mapToReturn.UnlockBits(bitmapData);
            return mapToReturn;
        }
        /// <summary>
        /// Mask color that marks a pixel for comparison in PercentageDifference.
        /// </summary>
        public readonly static Color MyWhite = Color.FromArgb(255, 255, 255, 255);
        public readonly static Color MyBlack = Color.FromArgb(255, 0, 0, 0);
        public readonly static float MyRedWeight = 0.2989f;
        public readonly static float MyGreenWeight = 0.587f;
        public readonly static float MyBlueWeight = 0.114f;

        /// <summary>
        /// Squared RGB distance divided by 3 × 256² = 196608, ignoring alpha. Black against pure
        /// red gives 65025 / 196608 ≈ 0.331, and black against white gives 195075 / 196608 ≈ 0.992,
        /// so results stay below 1.
        /// </summary>
        private static double ColorPercentage(Color x, Color y)
        {
            return (((x.R - y.R) * (x.R - y.R)) + ((x.G - y.G) * (x.G - y.G)) + ((x.B - y.B) * (x.B - y.B))) / (Math.Pow(256, 2) * 3);

        }
        #endregion

        #region Save and copy files after and in the process of test
        /**
       * Path for current test result image
       * */
        public static string GetCurrentTestResultPath(string name, int imageNum = 0)
        {
            // Builds the reference image name from TestResultFilename and the index, so index 2
            // ends in "2.png"; returning null for a missing file is how CompareTestCase and
            // CopyResult find the end of the sequence.
            string imagePath = Path.Combine(TestCasesDir, name, Settings.Default.TestResultFilename + imageNum + ".png");
            if (File.Exists(imagePath))
            {
                return imagePath;
            }
            return null;
        }
        /**
         * Path for test case comparison image
         * */
        public static string GetNewTestResultPath(string name, int imageNum = 0)
        {
            // Same lookup for the last-run images named LastTestRunResultFilename plus index,
            // which CopyScreenshots writes.
            string imagePath = Path.Combine(TestCasesDir, name, Settings.Default.LastTestRunResultFilename + imageNum + ".png");
            if (File.Exists(imagePath))
            {
                return imagePath;
            }
            return null;
        }
        /**
         * number of screenshots in test case image
         * */
        public static int GetScreenshotNum(string name)
        {
            // Counts last-run images from index 0 up to the first missing index, so with files 0,
            // 1 and 3 the result is 2.
            int result = 0;
            string testPath = Path.Combine(TestCasesDir, name, Settings.Default.LastTestRunResultFilename + result + ".png");
            while (File.Exists(testPath)) {
                result++;
                testPath = Path.Combine(TestCasesDir, name, Settings.Default.LastTestRunResultFilename + result + ".png");
            }
            return result;
        }
        /**
         * Makes results from last test as testcase comparison
         * */
        public static void CopyResult(string name)
        {
            var imageIndex = 0;
            string newTestCase = GetNewTestResultPath(name);
            // Copying goes on while last-run screenshots exist; when the reference file of the
            // same index is missing, oldTestCase is null and the reference is created at its usual
            // path.
            string oldTestCase = GetCurrentTestResultPath(name);
            // Reference images with indexes beyond the last-run set are left untouched, and
            // nothing is copied when index 0 of the last-run set is missing.
            while (newTestCase != null)
            {
                File.Copy(newTestCase, oldTestCase ?? Path.Combine(TestCasesDir, name, Settings.Default.TestResultFilename + imageIndex + ".png"), true);
                imageIndex++;
                newTestCase = GetNewTestResultPath(name, imageIndex);
                oldTestCase = GetCurrentTestResultPath(name, imageIndex);
            }
        }
        /**
         * Copies screenshots taken since the start time into the testcase folder named "LastTestRunResultFilename" + index
         * */
        public static void CopyScreenshots(string testFolder, DateTime startTime, bool isAddCase = false)
        {
            // Each screenshot written at or after startTime is copied into the case folder as
            // last-run image i, also as reference image i when isAddCase is set, and then deleted
            // from the game's folder so a later run does not pick it up again.
            var directory = new DirectoryInfo(ScreenshotsDir);
            // Screenshots are numbered in name order (GetFiles returns them unsorted on Linux), so
            // the indexes follow the order the game named them in.
            FileInfo[] files = directory.GetFiles().OrderBy(file => file.Name).ToArray();
            List<string> filesToCopy = new List<string>();
            // i counts only copied files, so the indexes stay contiguous from 0 even when older
            // screenshots are skipped.
            int i = 0;
            foreach (FileInfo file in files)
            {
                if (file.LastWriteTime >= startTime)
                {
                    filesToCopy.Add(file.FullName);
                    File.Copy(file.FullName, Path.Combine(TestCasesDir, testFolder, Settings.Default.LastTestRunResultFilename + i + ".png"), true);
                    if (isAddCase)
                    {
                        File.Copy(file.FullName, Path.Combine(TestCasesDir, testFolder, Settings.Default.TestResultFilename + i + ".png"), true);

                    }
                    File.Delete(file.FullName);
                    i++;
                }
            }
            // This file is copied without an index as LastTestRunResultFilename.png. The loop
            // above already moves and deletes it when its write time is at or after startTime, so
            // this branch only sees it when it is older.
            string path = Path.Combine(ScreenshotsDir, "TestingToolResult.png");
            if (File.Exists(path))
            {
                File.Copy(path, Path.Combine(TestCasesDir, testFolder, Settings.Default.LastTestRunResultFilename + ".png"), true);
                File.Delete(path);
            }

        }
        /**
         * Copies LastGameLog into the testcase folder with provided name
         * */
        public static void CopyLastGamelog(string testFolder, string resultType)
        {
            // resultType is used as the whole destination file name, and an existing file of that
            // name is overwritten.
            File.Copy(GameLogPath, Path.Combine(TestCasesDir, testFolder, resultType), true);
        }
        /**
         * Copies LastSave into the testcase
         * */
        public static void CopyLastSave(string testFolder, string resultType)
        {
            // Only the .sbc file is checked for; both files are copied under resultType with their
            // own extensions. The temporary save folder is then deleted with everything in it,
            // whether or not anything was copied, unless a copy throws first.
            if (File.Exists(Path.Combine(UserSaveFolder, Settings.Default.TempSaveDir, "Sandbox.sbc")))
            {
                File.Copy(Path.Combine(UserSaveFolder, Settings.Default.TempSaveDir, "Sandbox.sbc"), Path.Combine(TestCasesDir, testFolder, resultType + ".sbc"), true);
                File.Copy(Path.Combine(UserSaveFolder, Settings.Default.TempSaveDir, "SANDBOX_0_0_0_.sbs"), Path.Combine(TestCasesDir, testFolder, resultType + ".sbs"), true);
            }

            //Cleanup
            if (Directory.Exists(Path.Combine(UserSaveFolder, Settings.Default.TempSaveDir)))
            {
                var dir = new DirectoryInfo(Path.Combine(UserSaveFolder, Settings.Default.TempSaveDir));
                dir.Delete(true);
            }
        }
        /**
         * Replaces the test case save with last save
         * */
        public static void ReplaceLastSave(string testFolder)
        {
            // Promotes the last-run save pair to the reference save pair; either copy throws if
            // its last-run file is missing.
            File.Copy(Path.Combine(TestCasesDir, testFolder, Settings.Default.LastTestRunResultFilename + ".sbc"), Path.Combine(TestCasesDir, testFolder, Settings.Default.TestResultFilename + ".sbc"), true);
            File.Copy(Path.Combine(TestCasesDir, testFolder, Settings.Default.LastTestRunResultFilename + ".sbs"), Path.Combine(TestCasesDir, testFolder, Settings.Default.TestResultFilename + ".sbs"), true);
        }
        /**
         * Copies one directory to anotherr
         * */
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created. Existing files in the
            // destination are overwritten and files present only there are kept.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }


            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        #endregion

        #region Text Files Comparison
        /**
         * Gets text filtered according to the ignore filters
         * */
        public static string GetFilteredStringFromFile(string filename)
        {
            // Each line of the IgnoreFilters setting is an element name. Filters run in order,
            // each on the output of the previous one, and each removes matching elements by the
            // first of three patterns that applies: elements whose xsi:type equals the filter,
            // then elements opened exactly as <name>, then self-closing <name .../> elements.
            string[] param = Settings.Default.IgnoreFilters.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var textResult = File.ReadAllText(filename);
            var resultBuilder = new StringBuilder();
            foreach (var item in param)
            {
                var value = "";
                // IndexOfAllXsi sets value to the name of the element carrying the xsi:type
                // attribute, or leaves it null when no element has that type; a non-null value
                // always comes with at least one match.
                var matches = IndexOfAllXsi(textResult, " xsi:type=\"" + item + "\">", out value);

                if (value != null)
                {
                    if (matches.Count != 0)
                        RemoveMatches(matches, value, textResult, resultBuilder);
                }
                else
                {
                    // No xsi:type match, so elements written exactly as <name> are removed
                    // together with their content up to </name>.
                    matches = IndexOfAllInBrackets(textResult, "<" + item + ">");
                    if (matches.Count != 0)
                    {
                        RemoveMatches(matches, item, textResult, resultBuilder);
                    }
                    else
                    {
                        // Neither pattern matched, so self-closing elements that begin with <name
                        // followed by a space are tried.
                        matches = IndexOfAllEndBracket(textResult, "<" + item + " ");

                        var prevIndex = 0;

                        for (int i = 0; i < matches.Count; i++)
                        {

                            var index = matches[i];
                            // Each removal runs from just after the character before the opening
                            // '<' up to the "/>" closing its tag, plus the whitespace after it, so
                            // the next element starts at the original indentation. Elements whose
                            // tag is not self-closing are kept.
                            var closeIndex = textResult.IndexOf('>', index + 1);
                            if (closeIndex == -1 || textResult[closeIndex - 1] != '/')
                                continue;
                            var newIndex = closeIndex + 1;

                            while (textResult[newIndex] == '\r' || textResult[newIndex] == '\n' || textResult[newIndex] == ' ' || textResult[newIndex] == '\t')
                            {
                                newIndex++;
                            }
                            if (newIndex != -1)
                            {
                                resultBuilder.Append(textResult.Substring(prevIndex, index - prevIndex + 1));
                                prevIndex = newIndex;
                            }
                        }
                        // Whatever follows the last removed element is appended; with no matches
                        // the whole text is copied unchanged.
                        resultBuilder.Append(textResult.Substring(prevIndex));
                    }
                }

                // The filtered text becomes the input of the next filter, and the builder is
                // replaced so results do not accumulate across filters.
                textResult = resultBuilder.ToString();
                resultBuilder = new StringBuilder();
            }

            return textResult;
        }
        /// <summary>
        /// Rebuilds the text into resultBuilder, keeping everything except each matched element
        /// from its '&lt;' through its closing tag and the whitespace after it. For "
        /// &lt;A&gt;1&lt;/A&gt;" then CR LF then "  &lt;B/&gt;" with value A, the match is at 1,
        /// "&lt;/A&gt;" starts at 6, newIndex is 6 + 1 + 3 = 10, whitespace skipping moves it to
        /// 14, and the result is "  &lt;B/&gt;".
        /// </summary>
        private static void RemoveMatches(List<int> matches, string value, string result, StringBuilder resultBuilder)
        {
            int prevIndex = 0;
            var length = value.Length;

            for (int i = 0; i < matches.Count; i++)
            {

                var index = matches[i];
                // Skips to the closing tag. It searches for the close tag after the opening tag
                // and skips past it, then removes the following whitespace.
                // Nested elements with the same name end the removal at the inner close tag.
                var newIndex = result.IndexOf("</" + value + ">", index + length) + length + 3;
                while (result[newIndex] == '\r' || result[newIndex] == '\n' || result[newIndex] == ' ' || result[newIndex] == '\t')
                {
                    newIndex++;
                }
                if (newIndex != -1)
                {
                    // The kept slice includes the character at index, the one just before '<'.
                    resultBuilder.Append(result.Substring(prevIndex, index - prevIndex + 1));
                    prevIndex = newIndex;
                }
            }
            resultBuilder.Append(result.Substring(prevIndex));
        }

        /// <summary>
        /// Returns the position just before each non-overlapping occurrence of expr; the first
        /// search starts at 0 because index begins at -expr.Length. The minus one gives the
        /// position RemoveMatches expects.
        /// </summary>
        private static List<int> IndexOfAllInBrackets(string str, string expr)
        {
            List<int> allIndexes = new List<int>();
            int index = -expr.Length;
            while ((index = str.IndexOf(expr, index + expr.Length)) != -1)
            {
                allIndexes.Add(index - 1);
            }

            return allIndexes;
        }
        /// <summary>
        /// Only the first occurrence is checked: the code scans to the end of its line and requires
        /// that line to end in "/&gt;" right before the line break. If it does, that occurrence and
        /// every later one are returned, each as the position before '&lt;'; if not, the list is
        /// empty and this filter removes nothing even when later occurrences are self-closing. The
        /// caller checks the later ones one by one.
        /// </summary>
        private static List<int> IndexOfAllEndBracket(string str, string expr)
        {
            List<int> allIndexes = new List<int>();

            var index = str.IndexOf(expr, 0);
            if (index == -1)
                return allIndexes;

            var endIndex = index + expr.Length;
            // The scan stops at the first CR or LF after the match, so one must follow it.
            while (str[endIndex] != '\r' && str[endIndex] != '\n')
            {
                endIndex++;
            }

            if (str[endIndex - 2] == '/' && str[endIndex - 1] == '>')
                allIndexes.Add(index - 1);
            else
                return allIndexes;

            while ((index = str.IndexOf(expr, index + expr.Length)) != -1)
            {
                allIndexes.Add(index - 1);
            }

            return allIndexes;
        }
        /// <summary>
        /// Finds opening tags that contain expr and reports the element name through value. For
        /// &lt;Item xsi:type="Foo"&gt; the match is the space before xsi:type, the last '&lt;' is 5
        /// characters earlier, so length is 5, value is Item and the stored position is the
        /// character before '&lt;'.
        /// </summary>
        private static List<int> IndexOfAllXsi(string str, string expr, out string value)
        {
            value = null;
            List<int> allIndexes = new List<int>();

            var index = str.IndexOf(expr, 0);

            if (index == -1)
                return allIndexes;


            var brackIndex = str.LastIndexOf('<', index);
            var length = index - brackIndex;
            value = str.Substring(brackIndex + 1, length - 1);
            if (value == null)
                return allIndexes;
            allIndexes.Add(index - length - 1);
            // Later matches reuse the first match's length, so their positions are right only when
            // their element names have the same length; xsi:type must also be the first attribute
            // for value to hold just the name.
            while ((index = str.IndexOf(expr, index + expr.Length)) != -1)
            {
                allIndexes.Add(index - length - 1);
            }


            return allIndexes;
        }
        #endregion

        #region Synchronous and Asynchronous
        /**
         * adds SyncRendering to config file with value "value"
         * */
        public static void AddSyncRenderingToCfg(bool value, string cfgPath = null)
        {
            // Lines always come from the game's ConfigFile; cfgPath only chooses where the result
            // is written, so a case's config becomes a copy of the game's config with this flag
            // set. The key is expected on one line and its value element on the next.
            string[] lines = File.ReadAllLines(ConfigFile);
            var synced = false;
            for (int i = 0; i < lines.Length; i++)
            {
                synced = lines[i].Contains("SyncRendering");
                if (synced)
                {
                    // bool.ToString writes True or False, which CheckSyncRenderingFromCfg matches
                    // after lowering case. The key line must not be the last line of the file.
                    lines[i + 1] = "      <Value xsi:type=\"xsd:string\">" + value + "</Value>";
                    break;
                }
            }
            if (!synced)
            {
                var resultList = lines.ToList<string>();
                // Without the key, a new item is inserted before the last two lines; each insert
                // goes at Count - 2 of the grown list, so the four lines keep their order: lines
                // a, b, X, Y become a, b, the four new lines, X, Y.
                resultList.Insert(resultList.Count - 2, "    <item>");
                resultList.Insert(resultList.Count - 2, "      <Key xsi:type=\"xsd:string\">SyncRendering</Key>");
                resultList.Insert(resultList.Count - 2, "      <Value xsi:type=\"xsd:string\">" + value + "</Value>");
                resultList.Insert(resultList.Count - 2, "    </item>");
                lines = resultList.ToArray();
            }
            // The target file is deleted and rewritten in full.
            File.Delete(cfgPath != null ? cfgPath : ConfigFile);
            File.WriteAllLines(cfgPath != null ? cfgPath : ConfigFile, lines);
        }
        /**
         * Checks if the config file has SyncRendering set to true
         * */
        public static bool CheckSyncRenderingFromCfg(string cfg)
        {
            // The first SyncRendering key whose next line contains true or false, in any case,
            // decides the result; keys followed by neither are passed over, and a file without a
            // deciding key gives false. A missing file throws.
            string[] lines = File.ReadAllLines(cfg);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("SyncRendering"))
                {
                    if (lines[i + 1].ToLower().Contains("true"))
                    {
                        return true;
                    }
                    else if (lines[i + 1].ToLower().Contains("false"))
                    {
                        return false;
                    }
                }
            }
            return false;

        }
        /**
         * Copies sync test to async test
         * */
        public static void DirectoryCopyForSyncAsync(string currentCase)
        {
            // The new name swaps the suffix according to the current SynchronizedRendering
            // setting: with it on, "Base-sync" becomes "Base-async"; with it off, "Base-async"
            // becomes "Base-sync". "-async" does not contain "-sync", so the two replacements
            // never overlap.
            var newCase = "";
            bool isSync = SynchronizedRendering;
            if (isSync)
            {
                newCase = currentCase.Replace("-sync", "-async");
            }
            else
            {
                newCase = currentCase.Replace("-async", "-sync");
            }
            // An empty case name returns before anything is copied.
            if (string.IsNullOrEmpty(currentCase))
                return;

            DirectoryCopy(Path.Combine(TestCasesDir, currentCase), Path.Combine(TestCasesDir, newCase), true);
            // The copied case gets the opposite rendering flag, written into its own config file
            // from the game's config.
            AddSyncRenderingToCfg(!isSync, Path.Combine(TestCasesDir, newCase, Settings.Default.GameAppName + ".cfg"));
            var inputXmlPath = Path.Combine(TestCasesDir, newCase, "input.xml");
            var rplText = File.ReadAllText(inputXmlPath);
            // Every occurrence of the old case name in the copied input.xml text is replaced by
            // the new name, wherever it appears.
            rplText = rplText.Replace(currentCase, newCase);
            File.WriteAllText(inputXmlPath, rplText);
        }
        #endregion

        #region xml files comparison
        /**
     * diff two save documents for the given tags
     * uses int and double thresholds
     * */
        public static bool CompareDocs(string docName1, string docName2, int intThreshold, double doubleThreshold, List<string> tags, HashSet<string> ignoreTags, out StringBuilder log)
        {
            // Returns false when any compared value, count or name differs, logging each step to
            // log; an entity of docName1 with no EntityId match in docName2 is not compared. tags
            // must not be empty, because Aggregate throws on an empty sequence.
            bool result = true;
            log = new StringBuilder();
            log.Append("\r\nCompare " + docName1 + " vs " + docName2);
            log.Append("\r\nInt Threshold: " + intThreshold);
            log.Append("\r\nDouble Threshold: " + doubleThreshold);
            log.Append("\r\nTags to compare: { " + tags.Aggregate((a, b) => a + ", " + b) + " }");
            log.Append("\r\nTags to ignore: { " + string.Join(", ", ignoreTags) + " }");


            foreach (var tag in tags)
            {
                log.Append("\r\n\r\n///////////////////////////////////////////////////////////////////");
                log.Append("\r\n\r\nBeginning comparison for tag: " + tag);
                log.Append("\r\n\r\n///////////////////////////////////////////////////////////////////\r\n");

                // Both documents are loaded again for every tag.
                XDocument doc1 = XDocument.Load(docName1);
                XDocument doc2 = XDocument.Load(docName2);
                var entities1 = doc1.Descendants("MyObjectBuilder_EntityBase");
                var entities2 = doc2.Descendants("MyObjectBuilder_EntityBase");

                // With no entities in either save the method stops at once with false, skipping
                // the remaining tags.
                if (IsNullOrEmpty(entities1) || IsNullOrEmpty(entities2))
                {
                    log.Append("\r\ndiffError: No Sector objects found to compare");
                    return false;
                }

                var element1Enumerator = entities1.GetEnumerator();
                var element2Enumerator = entities2.GetEnumerator();
                // Entities are matched by EntityId by searching the second save from its start for
                // each entity of the first save; an entity that is absent from it is skipped
                // without being reported.
                while (element1Enumerator.MoveNext())
                {
                    element2Enumerator = entities2.GetEnumerator();
                    var currentEntity1 = element1Enumerator.Current;
                    // An entity without an EntityId gets the empty id and matches the first entity
                    // of the second save that also lacks one.
                    var currentID1 = currentEntity1.Descendants("EntityId").FirstOrDefault() != null ? currentEntity1.Descendants("EntityId").FirstOrDefault().Value : "";
                    string currentID2 = "";
                    XElement curentEntity2 = null;
                    bool match = false;
                    while (element2Enumerator.MoveNext())
                    {
                        curentEntity2 = element2Enumerator.Current;
                        currentID2 = curentEntity2.Descendants("EntityId").FirstOrDefault() != null ? curentEntity2.Descendants("EntityId").FirstOrDefault().Value : "";

                        if (currentID1 == currentID2)
                        {
                            match = true;
                            break;
                        }
                    }
                    if (match)
                    {

                        log.Append("\r\n\r\n********** " + (currentEntity1.Attributes().FirstOrDefault() != null ? currentEntity1.Attributes().FirstOrDefault().Value : "") + " EntityId1=" + currentID1 + " vs EntityId2=" + currentID2 + " **********\r\n");

                        var currentEntities1 = currentEntity1.Descendants(tag);
                        var currentEntities2 = curentEntity2.Descendants(tag);
                        var ignore = false;
                        // If any ancestor of the tag's elements, up to the document root, has a
                        // name or first attribute value listed in ignoreTags, the whole entity is
                        // skipped for this tag.
                        foreach (var item in currentEntities1.Ancestors())
                        {
                            if (ignoreTags.Contains(item.Name.LocalName) || (item.FirstAttribute != null && ignoreTags.Contains(item.FirstAttribute.Value)))
                            {
                                ignore = true;
                                break;
                            }
                        }
                        if (ignore)
                        {
                            log.Append("\r\nIgnored due to Ancestor");
                            continue;
                        }

                        var isNullEntities1 = IsNullOrEmpty(currentEntities1);
                        var isNullEntities2 = IsNullOrEmpty(currentEntities2);

                        if ((isNullEntities1 && !isNullEntities2) || (!isNullEntities1 && isNullEntities2))
                        {
                            log.Append("\r\ndiffError: " + tag + " objects were not found in one save game for this entity");
                            result = false;
                            continue;
                        }

                        if (currentEntities1.Count() != currentEntities2.Count())
                        {
                            log.Append("\r\ndiffError: Different number of " + tag + " objects in save games for this entity");
                            result = false;
                            continue;
                        }


                        // When no element is named after the tag in either entity, the tag is
                        // tried as an xsi:type value instead, on the entity itself and its
                        // descendants, and the presence and count checks run again.
                        if (isNullEntities1 && isNullEntities2)
                        {
                            currentEntities1 = currentEntity1.DescendantsAndSelf().Where(xsiresult => xsiresult.Attribute(xsi + "type") != null && xsiresult.Attribute(xsi + "type").Value == tag);
                            currentEntities2 = curentEntity2.DescendantsAndSelf().Where(xsiresult => xsiresult.Attribute(xsi + "type") != null && xsiresult.Attribute(xsi + "type").Value == tag);
                            isNullEntities1 = IsNullOrEmpty(currentEntities1);
                            isNullEntities2 = IsNullOrEmpty(currentEntities2);
                        }
                        if ((isNullEntities1 && !isNullEntities2) || (!isNullEntities1 && isNullEntities2))
                        {
                            log.Append("\r\ndiffError: " + tag + " objects were not found in one save game for this entity");
                            result = false;
                            continue;
                        }

                        if (currentEntities1.Count() != currentEntities2.Count())
                        {
                            log.Append("\r\ndiffError: Different number of " + tag + " objects in save games for this entity");
                            result = false;
                            continue;
                        }

                        if (isNullEntities1 && isNullEntities2)
                        {
                            log.Append("\r\nNothing to compare for: " + tag);
                            continue;
                        }
                        var enumerator1 = currentEntities1.GetEnumerator();
                        var enumerator2 = currentEntities2.GetEnumerator();


                        // Matching elements are paired in document order; equal counts were
                        // checked above.
                        while (enumerator1.MoveNext() && enumerator2.MoveNext())
                        {
                            var childElement1 = enumerator1.Current;
                            var childElement2 = enumerator2.Current;
                            if (childElement1 != null || childElement2 != null)
                            {
                                log.Append("\r\n\r\n----------------------\r\n");
                                string ancestorsInfo = childElement1 != null ? getAncenstorsInfo(childElement1, true) : getAncenstorsInfo(childElement2, true);
                                log.Append("\r\n" + ancestorsInfo);

                                if ((childElement1 == null && childElement2 != null) || (childElement1 != null && childElement2 == null))
                                {
                                    log.Append("\r\n diffError: Element in one file was null while in other wasn't");
                                    result = false;
                                    continue;
                                }

                                // Path strings for the leaves stop at this element's name, so each
                                // logged path is relative to the compared element.
                                var ancestorNameToStop = childElement1.Name.LocalName;
                                /////------------------------------

                                Queue<XElement> myQueue = new Queue<XElement>();
                                List<XElement> myList1 = new List<XElement>();
                                myQueue.Enqueue(childElement1);
                                while (myQueue.Count != 0)
                                {
                                    var element = myQueue.Dequeue();
                                    if (!element.HasElements)
                                    {
                                        myList1.Add(element);
                                    }
                                    foreach (var item in element.Elements())
                                    {
                                        if (item.HasElements)
                                        {
                                            if (ignoreTags.Contains(item.Name.LocalName) || (item.FirstAttribute != null && ignoreTags.Contains(item.FirstAttribute.Value)))
                                            {
                                                log.Append("\r\nIgnored element from comparison: " + item.Name.LocalName + (item.FirstAttribute != null ? " " + item.FirstAttribute.Value : ""));
                                                continue;
                                            }
                                        }
                                        if (item.HasElements)
                                        {
                                            myQueue.Enqueue(item);
                                        }
                                        else
                                        {
                                            myList1.Add(item);
                                        }
                                    }
                                }
                                ///-------------------------------
                                Queue<XElement> myQueue2 = new Queue<XElement>();
                                List<XElement> myList2 = new List<XElement>();
                                myQueue2.Enqueue(childElement2);
                                while (myQueue2.Count != 0)
                                {
                                    var element = myQueue2.Dequeue();
                                    if (!element.HasElements)
                                    {
                                        myList2.Add(element);
                                    }
                                    foreach (var item in element.Elements())
                                    {
                                        if ((!item.HasElements || !(ignoreTags.Contains(item.Name.LocalName) || (item.FirstAttribute != null && ignoreTags.Contains(item.FirstAttribute.Value)))))
                                        {

                                            if (item.HasElements)
                                            {
                                                myQueue2.Enqueue(item);
                                            }
                                            else
                                            {
                                                myList2.Add(item);

                                            }
                                        }
                                    }
                                }


                                // Leaves are compared by position, so a different count stops this
                                // pair without listing its values.
                                if (myList1.Count != myList2.Count)
                                {
                                    log.Append("\r\n diffError: This element has different number of values cannot compare");
                                    result = false;
                                }
                                else
                                {

                                    var childEnumerator1 = myList1.GetEnumerator();
                                    var childEnumerator2 = myList2.GetEnumerator();
                                    while (childEnumerator1.MoveNext() && childEnumerator2.MoveNext())
                                    {
                                        var item1 = childEnumerator1.Current;
                                        var item2 = childEnumerator2.Current;
                                        var ancestorsString = "   " + getAncenstorsInfo(item1, true, ancestorNameToStop);
                                        if (!item1.Name.LocalName.Equals(item2.Name.LocalName))
                                        {
                                            result = false;
                                            log.Append("\r\n" + ancestorsString + "diffError: Element names differ: " + item1.Name.LocalName + " vs " + item2.Name.LocalName);
                                            continue;
                                        }

                                        bool compareResult = true;
                                        string resultMessage = " Ok";

                                        // When both leaves have attributes, only the attributes
                                        // are compared, pairwise by position and skipping names in
                                        // ignoreTags; the element text is not compared in this
                                        // branch.
                                        if (item1.HasAttributes && item2.HasAttributes)
                                        {
                                            var attributes1 = item1.Attributes();
                                            var attributes2 = item2.Attributes();
                                            if (attributes1.Count() != attributes2.Count())
                                            {
                                                result = false;
                                                log.Append("\r\n" + ancestorsString + "diffError: Attributes for element differ: " + attributes1 + " vs " + attributes2);
                                                continue;
                                            }
                                            ancestorsString += "{ ";
                                            foreach (var attribute in attributes1)
                                            {
                                                ancestorsString += attribute.Name + "=" + (ignoreTags.Contains(attribute.Name.LocalName) ? "Ignored" : attribute.Value) + " ";
                                            }
                                            ancestorsString += "}";
                                            ancestorsString += " vs { ";
                                            foreach (var attribute in attributes2)
                                            {
                                                ancestorsString += attribute.Name + "=" + (ignoreTags.Contains(attribute.Name.LocalName) ? "Ignored" : attribute.Value) + " ";
                                            }
                                            ancestorsString += "}";
                                            var attEnum1 = attributes1.GetEnumerator();
                                            var attEnum2 = attributes2.GetEnumerator();
                                            while (attEnum1.MoveNext() && attEnum2.MoveNext())
                                            {
                                                if (!ignoreTags.Contains(attEnum1.Current.Name.LocalName))
                                                {
                                                    compareResult = CompareValues(attEnum1.Current.Value, attEnum2.Current.Value, intThreshold, doubleThreshold);
                                                    result &= compareResult;
                                                    if (!compareResult)
                                                    {
                                                        resultMessage = " diffError: DIFFERENCES DETECTED !!! (Int tolerance is " + intThreshold + ", double tolerance is " + doubleThreshold;
                                                    }
                                                }
                                            }


                                        }
                                        else if (ignoreTags.Contains(item1.Name.LocalName) || (item1.HasAttributes && ignoreTags.Contains(item1.FirstAttribute.Name.LocalName)))
                                        {
                                            ancestorsString += " Ignored";

                                        }
                                        else
                                        {
                                            // Otherwise the leaf texts are compared through
                                            // CompareValues.
                                            ancestorsString += item1.Value + " vs " + item2.Value;
                                            compareResult = CompareValues(item1.Value, item2.Value, intThreshold, doubleThreshold);
                                            result &= compareResult;
                                            if (!compareResult)
                                            {
                                                resultMessage = " diffError: DIFFERENCES DETECTED !!! (Int tolerance is " + intThreshold + ", double tolerance is " + doubleThreshold;
                                            }
                                        }
                                        log.Append("\r\n" + ancestorsString + resultMessage);

                                    }
                                }
                            }

                        }

                    }


                }

                log.Append("\r\n\r\n///////////////////////////////////////////////////////////////////");
                log.Append("\r\n\r\nEnding comparison for tag: " + tag);
                log.Append("\r\n\r\n///////////////////////////////////////////////////////////////////\r\n");
            }

            return result;
        }
        /// <summary>
        /// With intThreshold 2, "10" and "12" pass; with doubleThreshold 0.01, "1.5" and "1.52"
        /// fail because they differ by 0.02; "true" and "True" fail the exact string comparison.
        /// </summary>
        private static bool CompareValues(string value1, string value2, int intThreshold, double doubleThreshold)
        {
            int intVal1, intVal2;
            // Integer parsing is tried first so that whole numbers use the integer tolerance.
            // Anything else that parses as a number in the invariant culture uses the double
            // tolerance, and all other values must match exactly. The integer difference can
            // overflow for values near the int range ends.
            if (int.TryParse(value1, out intVal1) && int.TryParse(value2, out intVal2))
            {
                return Math.Abs(intVal1 - intVal2) <= intThreshold;
            }
            double doubleVal1, doubleVal2;
            if (double.TryParse(value1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleVal1) && double.TryParse(value2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleVal2))
            {
                return Math.Abs(doubleVal1 - doubleVal2) <= doubleThreshold;
            }

            return value1.Equals(value2);
        }
        /// <summary>
        /// Builds a root-first path by walking from the element (when self is set) or its parent
        /// upward and prepending each name with its first attribute value, stopping before
        /// SectorObjects or before an ancestor named ancestorNameToStop. For a Position leaf inside
        /// a Block whose first attribute value is Armor, stopping at Block gives "Position --&gt;
        /// "; without the stop it continues as "Block Armor --&gt; Position --&gt; " and on upward.
        /// </summary>
        private static string getAncenstorsInfo(XElement element, bool self = false, string ancestorNameToStop = null)
        {
            var ancestors = self ? element.AncestorsAndSelf() : element.Ancestors();
            string result = "";
            foreach (var item in ancestors)
            {
                var currentName = item.Name.LocalName;
                if (currentName.Equals("SectorObjects"))
                    break;
                if (ancestorNameToStop != null && ancestorNameToStop.Equals(currentName))
                    break;
                string attribute = "";

                if (item.FirstAttribute != null)
                    attribute = item.FirstAttribute.Value;
                result = (currentName + " " + attribute).Trim() + " --> " + result;
            }
            return result;
        }
        public static bool IsNullOrEmpty<T>(IEnumerable<T> enumerable)
        {
            // Any stops after the first element, so lazy queries are not enumerated in full.
            return enumerable == null || !enumerable.Any();
        }
        #endregion

        #region Game log handling
        public static string GetGameLog()
        {
            return File.ReadAllText(GameLogPath);
        }
        public static bool IsTestActuallyRunning()
        {
            // True when any process has the GameAppName setting as its name, whether or not this
            // tool started it.
            return Process.GetProcessesByName(Settings.Default.GameAppName).Length != 0;
        }
        public static bool CheckTestRunning()
        {
            // Returns false only when no game process exists and no test is marked running; every
            // other state shows a message and returns true, telling the caller not to start a
            // test.
            if(ProcessExited)
            {
                MessageBox.Show("Please wait till test finishes post processing");
                return true;
            }

            var actualProcessPresent = IsTestActuallyRunning();
            // Checking if application running but tester is normal
            if (actualProcessPresent && IsTestRunning)
            {
                MessageBox.Show("Game process is already running. Please wait fo the test to finish");
                return true;
            }

            // Checking if game wasn't started elsewhere, everything normal
            if (!actualProcessPresent && !IsTestRunning)
                return false;

            // Checking if game process is on but the tool is fine, user might have start it manually
            if (actualProcessPresent && !IsTestRunning)
            {
                MessageBox.Show("Game process is already running. First close it and then run the test");
                return true;
            }

            //Normally this shouldn't happen, but if it is, set tester right
            IsTestRunning = false;
            MessageBox.Show("Something went wrong! You are advised to restart the application");
            return true;

        }
        /**
         * directory where the game stores its screenshots
         * */
        public static string ScreenshotsDir
        {
            get
            {
                // The screenshots folder never gets the Dedicated suffix, unlike the save, test
                // case and log paths below.
                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName,
                        "Screenshots");
            }
        }
        /**
        * every save setting file stored here
        * */
        public static string UserSaveFolder
        {
            get
            {
                // With TestDedicated on, the game folder gets a Dedicated suffix, so
                // SpaceEngineers saves are looked up under SpaceEngineersDedicated\Saves in the
                // roaming application data folder.
                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName + (Settings.Default.TestDedicated ? "Dedicated" : ""),
                        "Saves");
            }
        }
        /**
        * directory used to store all test cases
        * */
        public static string TestCasesDir
        {
            get
            {
                // Follows the same suffix rule as UserSaveFolder, so dedicated and normal test
                // cases live in separate folders.
                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName + (Settings.Default.TestDedicated ? "Dedicated" : ""),
                        "TestCases");
            }
        }
        /**
        * Path to temporarily store any temporary args
        * */
        public static string TempArgsDir
        {
            get
            {
                // Always the non-dedicated TestCases folder, which is the same path as
                // TestCasesDir when TestDedicated is off.
                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName,
                        "TestCases");
            }
        }
        /**
        * Path to logs after each game process
        * */
        public static string GameLogPath
        {
            get
            {
                // Both the folder and the file name get the suffix: SpaceEngineers with
                // TestDedicated gives SpaceEngineersDedicated\SpaceEngineersDedicated.log.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName + (Settings.Default.TestDedicated ? "Dedicated" : ""),
                        Settings.Default.GameAppName + (Settings.Default.TestDedicated ? "Dedicated" : "") + ".log");

            }
        }
        /**
         * Path to configuration file if exists to get the steam configurations, usually not required
         * */
        public static string ConfigFile
        {
            get
            {
                // The game config that AddSyncRenderingToCfg reads; it has no dedicated variant
                // here.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName,
                        Settings.Default.GameAppName + ".cfg");

            }
        }
        /**
        * Path to configuration file if exists to get the steam configurations, dedicated server
        * */
        public static string ConfigFileDedicated
        {
            get
            {
                // The file name has a hyphen before Dedicated, for example
                // SpaceEngineers-Dedicated.cfg inside the SpaceEngineersDedicated folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Settings.Default.GameAppName + "Dedicated",
                        Settings.Default.GameAppName + "-Dedicated.cfg");

            }
        }
        /**
         * Gets the path for steam installation
         * */
        public static string GetSteamExe()
        {

            string result = null;
            RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;

            // Reads the SteamExe value under the current user's Steam key; the result stays null
            // when the key is absent.
            rkey = rkey.OpenSubKey(@"Software\Valve\Steam");
            if (rkey != null)
            {
                result = rkey.GetValue("SteamExe").ToString();
            }
            return result;
        }
        /**
         * gets the appID of the game
         * */
        public static string GetAppID()
        {
            string result = null;
            // Looks for steam_appid.txt in GameDir first, then in the folder found by cutting
            // GameDir at the first occurrence of GameAppName and appending the name:
            // Games\SpaceEngineers\Bin64 gives Games\SpaceEngineers\steam_appid.txt. If GameDir
            // lacks the name, all of GameDir is kept and the name is appended to it.
            var resultPath = Path.Combine(Settings.Default.GameDir, "steam_appid.txt");
            if (!File.Exists(resultPath))
            {
                resultPath = Settings.Default.GameDir.Split(new string[] { Settings.Default.GameAppName }, StringSplitOptions.None)[0] + Settings.Default.GameAppName + "\\steam_appid.txt";
            }
            if (File.Exists(resultPath))
            {
                // The first line, trimmed, is the id.
                result = File.ReadAllLines(resultPath)[0].Trim();
            }
            else
            {
                // Without either file, the id comes from appIdDictionary.
                result = appIdDictionary[Settings.Default.GameAppName];
            }
            return result;
        }
        /**
         * gets path where test resources can be found
         * */
        public static string GetSteamPath()
        {
            var result = "";
            RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;

            rkey = rkey.OpenSubKey(@"Software\Valve\Steam");
            if (rkey != null)
            {
                // The game's Bin64 folder in Steam's common library under SteamPath; the empty
                // string means the key or the folder is missing.
                result = Path.Combine(
                    rkey.GetValue("SteamPath").ToString(),
                        "steamapps",
                        "common",
                        Settings.Default.GameAppName,
                        "Bin64"
                    );
                if (!Directory.Exists(result))
                {
                    result = "";
                }
            }
            return result;
        }
        /**
         * Gets the color for result browser
         * */
        public static Color GetColorFromTestResult(TestResult testResult, int exitCode)
        {
            // A nonzero exit code selects the darker color of each pair. Results outside the three
            // listed groups keep gray or white.
            var isDedicated = exitCode != 0;
            Color result = isDedicated ? Color.Gray : Color.White;
            if (testResult == TestResult.FIRST_TEST || testResult == TestResult.TEST_SUCCESSFUL)
            {
                result = isDedicated ? Color.DarkGreen : Color.LightGreen;
            }
            else if (testResult == TestResult.TEST_FAILED || testResult == TestResult.TEST_CRASHED)
            {
                result = isDedicated ? Color.Maroon : Color.Crimson;
            }
            else if (testResult == TestResult.IMAGES_DIFFER || testResult == TestResult.ASSERTION_DETECTED || testResult == TestResult.SAVES_DIFFER || testResult == TestResult.PERFORMANCE_STATS_DIFFER)
            {
                result = isDedicated ? Color.Peru : Color.NavajoWhite;
            }
            return result;
        }
        #endregion

        #region Dedicated server setup
        public static string DedicatedLastSessionFilePath
        {
            get
            {
                // Follows UserSaveFolder, so it lies under the Dedicated folder when TestDedicated
                // is on.
                return Path.Combine(UserSaveFolder, "LastSession.sbl");
            }
        }
        public static void ConfigDedicated(string saveDedicated)
        {
            // The last-session file is written before the server config is edited.
            InitSavesPathDedicated(saveDedicated);

            string[] lines = File.ReadAllLines(ConfigFileDedicated);
            for (int i = 0; i < lines.Length; i++)
            {
                // Only the first ServerName line is replaced; when none exists the file is
                // rewritten unchanged.
                if (lines[i].Contains("<ServerName"))
                {
                    lines[i] = "  <ServerName>TestingToolServer</ServerName>";
                    break;
                }
            }
            File.Delete(ConfigFileDedicated);
            File.WriteAllLines(ConfigFileDedicated, lines);
        }
        public static void InitSavesPathDedicated(string currentSave)
        {
            // Writes a last-session XML document whose Path element holds the full save folder for
            // currentSave, replacing any existing file.
            var fileQueue = new List<string>(5);
            fileQueue.Add("<?xml version=\"1.0\"?>");
            fileQueue.Add("<MyObjectBuilder_LastSession xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            fileQueue.Add("  <Path>" + Path.Combine(UserSaveFolder, currentSave) + "</Path>");
            fileQueue.Add("  <IsContentWorlds>false</IsContentWorlds>");
            fileQueue.Add("</MyObjectBuilder_LastSession>");

            File.WriteAllLines(DedicatedLastSessionFilePath, fileQueue, System.Text.Encoding.UTF8);
        }
        public static async void WriteInputTask()
        {
            // Every 10 seconds while the dedicated process runs, writes 'P' to its standard input
            // and flushes. Write errors are swallowed, so the loop keeps going until the field is
            // null or the process has exited. The process must have been started with standard
            // input redirected; otherwise every write throws and is swallowed.
            while (ProcessDedicated != null && !ProcessDedicated.HasExited)
            {
                System.Threading.Thread.Sleep(10000);
                try
                {
                    await ProcessDedicated.StandardInput.WriteAsync('P');
                    await ProcessDedicated.StandardInput.FlushAsync();
                }
                catch
                {

                }
            }

        }
        #endregion
    }
}
