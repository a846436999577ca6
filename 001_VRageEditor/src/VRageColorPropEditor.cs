/*
 * Adapts the Telerik color editor to VRageMath colors: reads turn the grid's System.Drawing color
 * into a VRageMath.Color, and writes parse text back into channels.
 */
using Telerik.WinControls.UI;

namespace VRageEditor
{
    public class VRageColorPropEditor : PropertyGridColorEditor
    {
        public override object Value
        {
            get
            {
                var c = (System.Drawing.Color)base.Value;
                return new VRageMath.Color((int)c.R, (int)c.G, (int)c.B, (int)c.A);
            }
            set
            {
                // Expects text such as "{R:255 G:0 B:0 A:255}": the braces are trimmed, then
                // single spaces split it into R, G, B and A parts.
                string[] valParts = ((string)(value)).Trim(new char[] { '{', '}' }).Split(new char[] { ' ' });
                int r = int.Parse(valParts[0].Replace("R:", ""));
                int g = int.Parse(valParts[1].Replace("G:", ""));
                int b = int.Parse(valParts[2].Replace("B:", ""));
                int a = int.Parse(valParts[3].Replace("A:", ""));

                var c = System.Drawing.Color.FromArgb(a, r, g, b).ToArgb();
                base.Value = c;
            }
        }
    }
}
