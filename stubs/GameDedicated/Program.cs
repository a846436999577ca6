// Stand-in for the game's dedicated server, written from this project's callers (005_TestingTool): it loads the world
// named in LastSession.sbl and saves it where the tool collects the end-of-run save, writes its log, prints
// "Game ready" and reads its input until it is killed. Its first start writes its config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace GameDedicated
{
    static class Program
    {
        static void Main()
        {
            // <AppData>/<name>/Saves and <AppData>/<name>/<game>-Dedicated.cfg, with <name> = <game>Dedicated
            string name = Path.GetFileNameWithoutExtension(typeof(Program).Assembly.Location);
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name);
            string saves = Path.Combine(appData, "Saves"), config = Path.Combine(appData, name.Replace("Dedicated", "-Dedicated") + ".cfg");
            Directory.CreateDirectory(saves);
            if (!File.Exists(config))
                File.WriteAllLines(config, new[] { "<?xml version=\"1.0\"?>", "<MyConfigDedicated>", "  <ServerName>Server</ServerName>", "</MyConfigDedicated>" });
            var log = new List<string> { "Server " + XElement.Load(config).Element("ServerName").Value };
            string lastSession = Path.Combine(saves, "LastSession.sbl");
            if (File.Exists(lastSession))
            {
                string world = XElement.Load(lastSession).Element("Path").Value, save = Path.Combine(saves, "TestingToolSave");
                Directory.CreateDirectory(save);
                foreach (string file in new[] { "Sandbox.sbc", "SANDBOX_0_0_0_.sbs" })
                    if (File.Exists(Path.Combine(world, file)))
                        File.Copy(Path.Combine(world, file), Path.Combine(save, file), true);
                log.Add("Loaded world " + world);
            }
            log.Add("Game ready");
            File.WriteAllLines(Path.Combine(appData, name + ".log"), log);
            Console.WriteLine("Game ready");
            while (Console.Read() != -1) { }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
