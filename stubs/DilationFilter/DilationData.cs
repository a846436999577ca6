// Stand-in for the DilationForm library's DilationData, written from this project's callers: one
// image to dilate and the alpha mask that says which of its texels keep their colour.
using System.Drawing;

namespace DilationForm.Data
{
    public class DilationData
    {
        public Bitmap Image { get; set; }

        public Bitmap AlphaMaskImage { get; set; }

        public bool IsAlphaInGrayscale { get; set; }

        public string ImageName { get; set; }

        public string FilePath { get; set; }
    }
}
