// Stand-in for the FBX scene tree viewer that the model builder's Examine button starts, written from
// this project's callers (003 Examine passes one scene file path). It shows the file's node tree:
// binary FBX records (name and first string property) or ASCII FBX blocks.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SceneTreeView
{
    static class Program
    {
        const string BinaryMagic = "Kaydara FBX Binary  ";

        [STAThread]
        static void Main(string[] args)
        {
            var form = new Form { Text = "Scene tree view", Width = 500, Height = 600 };
            var tree = new TreeView { Dock = DockStyle.Fill };
            form.Controls.Add(tree);
            if (args.Length > 0)
            {
                form.Text += " - " + args[0];
                var root = tree.Nodes.Add(Path.GetFileName(args[0]));
                try
                {
                    var data = File.ReadAllBytes(args[0]);
                    if (data.Length > 27 && Encoding.ASCII.GetString(data, 0, BinaryMagic.Length) == BinaryMagic)
                        AddBinaryNodes(data, 27, data.Length, BitConverter.ToInt32(data, 23) >= 7500, root);
                    else
                        AddTextNodes(Encoding.UTF8.GetString(data), root);
                }
                catch (Exception e)
                {
                    root.Nodes.Add(e.Message);
                }
                tree.ExpandAll();
            }
            Application.Run(form);
        }

        /// <summary>
        /// Records from offset to end: end offset, property count, property bytes, name length, name,
        /// properties, nested records. A record of zeros ends a list. Version 7.5 widens the first three to 8 bytes.
        /// </summary>
        static void AddBinaryNodes(byte[] data, long offset, long end, bool wide, TreeNode parent)
        {
            int head = wide ? 25 : 13;
            while (offset + head <= end)
            {
                long next = wide ? BitConverter.ToInt64(data, (int)offset) : BitConverter.ToUInt32(data, (int)offset);
                if (next == 0)
                    break;
                long count = wide ? BitConverter.ToInt64(data, (int)offset + 8) : BitConverter.ToUInt32(data, (int)offset + 4);
                long length = wide ? BitConverter.ToInt64(data, (int)offset + 16) : BitConverter.ToUInt32(data, (int)offset + 8);
                int nameLength = data[offset + head - 1];
                long properties = offset + head + nameLength;
                var node = parent.Nodes.Add(Encoding.ASCII.GetString(data, (int)offset + head, nameLength) + FirstString(data, properties, count));
                AddBinaryNodes(data, properties + length, next, wide, node);
                offset = next;
            }
        }

        static string FirstString(byte[] data, long position, long count)
        {
            for (long i = 0; i < count; i++)
            {
                char type = (char)data[position++];
                if (type == 'S')
                    return ": " + Encoding.UTF8.GetString(data, (int)position + 4, BitConverter.ToInt32(data, (int)position)).Split('\0')[0];
                if ("YCIFDL".IndexOf(type) >= 0)
                    position += new[] { 2, 1, 4, 4, 8, 8 }["YCIFDL".IndexOf(type)];
                else
                    position += type == 'R' ? 4 + BitConverter.ToInt32(data, (int)position) : 12 + BitConverter.ToInt32(data, (int)position + 8);
            }
            return "";
        }

        static void AddTextNodes(string text, TreeNode root)
        {
            var node = root;
            foreach (var line in text.Split('\n').Select(x => x.Trim()).Where(x => !x.StartsWith(";")))
            {
                if (line.EndsWith("{"))
                    node = node.Nodes.Add(line.TrimEnd('{').Trim());
                else if (line == "}" && node != root)
                    node = node.Parent;
            }
        }
    }
}
