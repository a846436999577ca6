// Stand-in for the game executable with its testing plugin, written from this project's callers (005_TestingTool):
// it reads the testing tool's args file, records input.xml or replays it, and writes what the tool collects from a
// run: screenshots, the game log, the end-of-run save and the stats file. Its first start writes its config.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Game
{
    static class Program
    {
        static int Main()
        {
            // The tool's folders are named after the executable: <AppData>/<name>/...
            string name = Path.GetFileNameWithoutExtension(typeof(Program).Assembly.Location);
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name);
            Directory.CreateDirectory(Path.Combine(appData, "TestCases"));
            Directory.CreateDirectory(Path.Combine(appData, "Screenshots"));
            string config = Path.Combine(appData, name + ".cfg");
            if (!File.Exists(config))
                File.WriteAllLines(config, new[] { "<?xml version=\"1.0\"?>",
                    "<MyConfig xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">",
                    "  <Dictionary>", "  </Dictionary>", "</MyConfig>" });
            string argsFile = Path.Combine(appData, "TestCases", "TestingToolArgs.txt");
            if (!File.Exists(argsFile))
                return 0;

            // record|replay, test-case folder, session folder, run
            string[] args = File.ReadAllLines(argsFile);
            string casePath = args[1], session = args[2], inputFile = Path.Combine(casePath, "input.xml");
            var log = new List<string> { "Loading session " + session };
            if (args[0] == "record")
            {
                // The recorded input: one frame per screenshot, each a box drawn over the scene.
                new XElement("Input", new XElement("Case", casePath), new XElement("Crash", false),
                    new XElement("Frame", new XAttribute("Color", "#3366CC"), new XAttribute("X", 8), new XAttribute("Y", 8), new XAttribute("Size", 16)),
                    new XElement("Frame", new XAttribute("Color", "#CC9933"), new XAttribute("X", 36), new XAttribute("Y", 20), new XAttribute("Size", 12)),
                    new XElement("Frame", new XAttribute("Color", "#33CC66"), new XAttribute("X", 20), new XAttribute("Y", 28), new XAttribute("Size", 10)),
                    new XElement("Frame", new XAttribute("Color", "#9933CC"), new XAttribute("X", 44), new XAttribute("Y", 4), new XAttribute("Size", 8))).Save(inputFile);
                log.Add("Recording input to " + inputFile);
            }
            XElement input = XElement.Load(inputFile);
            var frames = input.Elements("Frame").ToList();
            Thread.Sleep(1000);
            if ((bool)input.Element("Crash"))
            {
                File.WriteAllLines(Path.Combine(appData, name + ".log"), log.Concat(new[] { "Crash requested by the input" }));
                return 1;
            }

            string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture);
            for (int i = 0; i < frames.Count; i++)
            {
                int size = (int)frames[i].Attribute("Size");
                using (var image = new Bitmap(64, 48, PixelFormat.Format32bppArgb))
                using (var graphics = Graphics.FromImage(image))
                using (var brush = new SolidBrush(ColorTranslator.FromHtml((string)frames[i].Attribute("Color"))))
                {
                    graphics.Clear(Color.DarkSlateGray);
                    graphics.FillRectangle(brush, (int)frames[i].Attribute("X"), (int)frames[i].Attribute("Y"), size, size);
                    string file = Path.Combine(appData, "Screenshots", stamp + "_" + i.ToString("D3") + ".png");
                    image.Save(file, ImageFormat.Png);
                    log.Add("Screenshot " + file);
                }
            }

            // The end-of-run save: the session's checkpoint and a sector with one entity per frame.
            string save = Path.Combine(appData, "Saves", "TestingToolSave");
            Directory.CreateDirectory(save);
            File.Copy(Directory.GetFiles(session, "*.sbc")[0], Path.Combine(save, "Sandbox.sbc"), true);
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            new XElement("MyObjectBuilder_Sector", new XAttribute(XNamespace.Xmlns + "xsi", xsi), new XElement("SectorObjects",
                frames.Select((frame, i) => new XElement("MyObjectBuilder_EntityBase", new XAttribute(xsi + "type", "MyObjectBuilder_Box"),
                    new XElement("EntityId", i + 1),
                    new XElement("PositionAndOrientation", new XElement("Position",
                        new XAttribute("x", (int)frame.Attribute("X")), new XAttribute("y", (int)frame.Attribute("Y")), new XAttribute("z", 0)))))))
                .Save(Path.Combine(save, "SANDBOX_0_0_0_.sbs"));

            // Stats: a header of names, then one sample per frame; the frame time grows with the box size.
            File.WriteAllLines(Path.Combine(casePath, "stats_LastTestRunResult.txt"), new[] { "FrameTime|Entities" }.Concat(
                frames.Select(frame => ((int)frame.Attribute("Size") * 1.04).ToString(CultureInfo.InvariantCulture) + "|" + frames.Count)));
            log.Add("Saved " + save);
            File.WriteAllLines(Path.Combine(appData, name + ".log"), log);
            return 0;
        }
    }
}
