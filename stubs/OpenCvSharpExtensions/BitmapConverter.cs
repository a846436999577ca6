// Stand-in for OpenCvSharp.Extensions' BitmapConverter, written from this project's callers:
// copies 8-bit Mats of 1, 3 or 4 channels to System.Drawing bitmaps (grey palette, BGR, BGRA)
// and back.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Bitmap ToBitmap(Mat src)
        {
            var channels = src.Channels();
            return ToBitmap(src, channels == 1 ? PixelFormat.Format8bppIndexed : channels == 3 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb);
        }

        public static Bitmap ToBitmap(Mat src, PixelFormat format)
        {
            var bitmap = new Bitmap(src.Width, src.Height, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                var palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                bitmap.Palette = palette;
            }
            Copy(src, bitmap, true);
            return bitmap;
        }

        /// <summary>
        /// Writes into dst's own memory when its size and type already match.
        /// </summary>
        public static void ToMat(Bitmap src, Mat dst)
        {
            // Create reallocates dst whenever its size or type differs, so a Mat of another size
            // is simply replaced here. OpenCvSharp's converter throws instead when the Mat's size
            // differs from the bitmap's.
            dst.Create(src.Height, src.Width, MatType.CV_8UC(Image.GetPixelFormatSize(src.PixelFormat) / 8));
            Copy(dst, src, false);
        }

        static void Copy(Mat mat, Bitmap bitmap, bool toBitmap)
        {
            int rowBytes = mat.Width * (int)mat.ElemSize();
            if (mat.Depth() != MatType.CV_8U || Image.GetPixelFormatSize(bitmap.PixelFormat) / 8 * bitmap.Width != rowBytes)
                throw new ArgumentException("The Mat and the Bitmap pixel formats differ.");
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), toBitmap ? ImageLockMode.WriteOnly : ImageLockMode.ReadOnly, bitmap.PixelFormat);
            var row = new byte[rowBytes];
            for (int y = 0; y < mat.Height; y++)
            {
                IntPtr matRow = mat.Ptr(y), bitmapRow = data.Scan0 + y * data.Stride;
                Marshal.Copy(toBitmap ? matRow : bitmapRow, row, 0, rowBytes);
                Marshal.Copy(row, 0, toBitmap ? bitmapRow : matRow, rowBytes);
            }
            bitmap.UnlockBits(data);
        }
    }
}
