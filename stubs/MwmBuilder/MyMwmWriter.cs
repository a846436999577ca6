// Stand-in for the model builder tool's .mwm writer, written from this project's callers (003 builds
// models; the model viewer's importer stand-in reads them back). The format is this stand-in's own:
//
// A BinaryWriter stream (little-endian; a String is BinaryWriter.Write(string): 7-bit encoded byte
// length, then UTF-8). Header: String "MwmStandIn", Int32 version 1. Then tags up to the end of the
// file, each: String tag name, Int32 payload length in bytes, the payload. A reader can skip any tag
// by its length. Payloads (Pairs = Int32 n, then n times String name, String value):
//   "Debug"                  Int32 n, n Strings: the source files used (.fbx, then .xml and .hkt if present)
//   "Parameters"             Pairs: the model parameters of the .xml configuration
//   "LODs"                   Int32 n, n times Single distance, String model (path relative to the
//                            content folder, no extension), by growing distance
//   "Dummies"                Int32 n, n times String name, 16 Singles matrix (row-major), Pairs custom data
//   "Vertices", "Normals", "Binormals", "Tangents"   Int32 n, n times 3 Singles
//   "TexCoords0"             Int32 n, n times 2 Singles
//   "MeshParts"              Int32 n, per part String material name, Pairs material parameters,
//                            Int32 m, m Int32 triangle indices; one part per .xml material
//   "Bones"                  Int32 n, n times String name, Int32 parent index (-1 for none), 16 Singles transform
//   "Animations"             Int32 n, n times String clip name, Double duration in seconds
//   "BoundingBox"            6 Singles: min x, y, z, max x, y, z
//   "HavokCollisionGeometry" Int32 n, n bytes: the .hkt file beside the scene file, else none
// The stand-in reads no geometry from the .fbx: Dummies, Vertices, Normals, Binormals, Tangents,
// TexCoords0, Bones and Animations are written with n = 0, mesh parts without indices, and a zero box.
using System;
using System.IO;
using MwmBuilder.Configuration;

namespace MwmBuilder
{
    public static class MyMwmWriter
    {
        /// <summary>
        /// The configuration's LOD models are relative to the model's folder, which is relativeFolder
        /// under the content folder.
        /// </summary>
        public static void Write(string mwmPath, string[] sources, MyModelConfiguration configuration, string relativeFolder, byte[] collision)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mwmPath));
            using (var writer = new BinaryWriter(File.Create(mwmPath)))
            {
                writer.Write("MwmStandIn");
                writer.Write(1);
                WriteTag(writer, "Debug", w => { w.Write(sources.Length); foreach (var source in sources) w.Write(source); });
                WriteTag(writer, "Parameters", w => WritePairs(w, configuration.Parameters));
                WriteTag(writer, "LODs", w =>
                {
                    w.Write(configuration.LODs.Length);
                    foreach (var lod in configuration.LODs) { w.Write(lod.Distance); w.Write(Path.Combine(relativeFolder, lod.Model)); }
                });
                foreach (var empty in new[] { "Dummies", "Vertices", "Normals", "Binormals", "Tangents", "TexCoords0" })
                    WriteTag(writer, empty, w => w.Write(0));
                WriteTag(writer, "MeshParts", w =>
                {
                    w.Write(configuration.Materials.Length);
                    foreach (var material in configuration.Materials)
                    {
                        w.Write(material.Name ?? "");
                        WritePairs(w, material.Parameters);
                        w.Write(0);
                    }
                });
                WriteTag(writer, "Bones", w => w.Write(0));
                WriteTag(writer, "Animations", w => w.Write(0));
                WriteTag(writer, "BoundingBox", w => { for (int i = 0; i < 6; i++) w.Write(0f); });
                WriteTag(writer, "HavokCollisionGeometry", w => { w.Write(collision.Length); w.Write(collision); });
            }
        }

        static void WriteTag(BinaryWriter writer, string name, Action<BinaryWriter> payload)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
                payload(w);
            var bytes = stream.ToArray();
            writer.Write(name);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        static void WritePairs(BinaryWriter w, MyModelParameter[] parameters)
        {
            w.Write(parameters.Length);
            foreach (var parameter in parameters)
            {
                w.Write(parameter.Name ?? "");
                w.Write(parameter.Value ?? "");
            }
        }
    }
}
