// Stand-in for DirectXTex's texconv, written from this project's callers (Job.CompressTexture):
// writes <-o folder>/<input name>.dds for each input image with the -m mipmap count, prints what
// it reads and writes, and prints "ERROR:" and exits with 1 when an input cannot be read.
using System;
using System.Collections.Generic;
using System.IO;

namespace TexTools
{
    static class Program
    {
        static int Main(string[] args)
        {
            string output = ".", format = "R8G8B8A8_UNORM";
            int mipmaps = 0;
            var files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-m": mipmaps = int.Parse(args[++i]); break;
                    case "-f": format = args[++i]; break;
                    case "-o": output = args[++i]; break;
                    case "-if": i++; break;
                    default:
                        if (!args[i].StartsWith("-")) files.Add(args[i]);
                        break;
                }
            }
            foreach (var file in files)
            {
                TexImage image;
                try
                {
                    image = TexImage.Load(file);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR: cannot read " + file + ": " + e.Message);
                    return 1;
                }
                // 0 asks for the full chain, as texconv does.
                int count = mipmaps > 0 ? Math.Min(mipmaps, TexImage.FullMipCount(image.Width, image.Height)) : TexImage.FullMipCount(image.Width, image.Height);
                var target = Path.Combine(output, Path.GetFileNameWithoutExtension(file) + ".dds");
                Console.WriteLine("reading " + file + " (" + image.Width + "x" + image.Height + ") as (" + image.Width + "x" + image.Height + "," + count + " " + format + ")");
                TexImage.WriteDds(target, new[] { image }, count, "2d");
                Console.WriteLine("writing " + target);
            }
            return 0;
        }
    }
}
