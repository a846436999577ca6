// Stand-in for DirectXTex's texassemble, written from this project's callers (AssembleJob):
// "texassemble cube|volume|array|cubearray [-w W] [-h H] [-m N] [-f FORMAT] -o FILE files..."
// writes the images, resized to one size, as one DDS; prints "ERROR:" and exits with 1 when a
// cube does not get 6 images (or a cube array a multiple of 6) or an image cannot be read.
using System;
using System.Collections.Generic;

namespace TexTools
{
    static class Program
    {
        static int Main(string[] args)
        {
            string kind = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty, output = null, format = "R8G8B8A8_UNORM";
            int width = 0, height = 0, mipmaps = 1;
            var files = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-w": width = int.Parse(args[++i]); break;
                    case "-h": height = int.Parse(args[++i]); break;
                    case "-m": mipmaps = int.Parse(args[++i]); break;
                    case "-f": format = args[++i]; break;
                    case "-o": output = args[++i]; break;
                    default:
                        if (!args[i].StartsWith("-")) files.Add(args[i]);
                        break;
                }
            }
            if (kind != "cube" && kind != "volume" && kind != "array" && kind != "cubearray" || output == null || files.Count == 0 ||
                (kind == "cube" && files.Count != 6) || (kind == "cubearray" && files.Count % 6 != 0))
            {
                Console.WriteLine("ERROR: wrong command or image count (" + files.Count + ") for " + kind);
                return 1;
            }
            var images = new List<TexImage>();
            foreach (var file in files)
            {
                try
                {
                    // Every image takes the size asked for, or else the first image's.
                    images.Add(TexImage.Load(file, width > 0 ? width : images.Count > 0 ? images[0].Width : 0, height > 0 ? height : images.Count > 0 ? images[0].Height : 0));
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR: cannot read " + file + ": " + e.Message);
                    return 1;
                }
                Console.WriteLine("reading " + file + " (" + images[images.Count - 1].Width + "x" + images[images.Count - 1].Height + ")");
            }
            // Volume slices keep one level; 0 asks for the full chain.
            int full = TexImage.FullMipCount(images[0].Width, images[0].Height);
            int count = kind == "volume" ? 1 : mipmaps > 0 ? Math.Min(mipmaps, full) : full;
            TexImage.WriteDds(output, images, count, kind);
            Console.WriteLine("writing " + kind + " (" + images[0].Width + "x" + images[0].Height + "," + count + " " + format + ") " + output);
            return 0;
        }
    }
}
