// Stand-in for the DilationFilter library's Dilation, written from this project's callers: grows
// the colours of the texels the alpha mask keeps into the ones it leaves transparent, one ring at
// a time, so that filtering and mipmaps do not pull in the colour of empty texels.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DilationForm.Data;

namespace DilationFilter
{
    public class Dilation
    {
        /// <summary>
        /// Edits each Image in place. A mask texel above zero keeps its colour; the mask is scaled
        /// to the image when the sizes differ.
        /// </summary>
        public void StartDilation(DilationData[] items)
        {
            foreach (var item in items)
                Dilate(item);
        }

        static void Dilate(DilationData item)
        {
            int width = item.Image.Width, height = item.Image.Height, stride, maskStride;
            int size = Image.GetPixelFormatSize(item.Image.PixelFormat) / 8;
            int maskSize = Image.GetPixelFormatSize(item.AlphaMaskImage.PixelFormat) / 8;
            // Grey masks hold the alpha in their first byte, colour masks in their alpha byte.
            int maskOffset = item.IsAlphaInGrayscale || maskSize < 4 ? 0 : 3;
            var pixels = Read(item.Image, out stride);
            var mask = Read(item.AlphaMaskImage, out maskStride);

            var filled = new bool[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int mx = x * item.AlphaMaskImage.Width / width, my = y * item.AlphaMaskImage.Height / height;
                    filled[y * width + x] = mask[my * maskStride + mx * maskSize + maskOffset] > 0;
                }

            var queued = new bool[width * height];
            var ring = new List<int>();
            for (int i = 0; i < filled.Length; i++)
                if (!filled[i] && HasFilledNeighbour(filled, width, height, i))
                {
                    ring.Add(i);
                    queued[i] = true;
                }

            var sums = new int[size];
            while (ring.Count > 0)
            {
                // Colours of a ring come only from texels filled before it.
                var colours = new byte[ring.Count * size];
                for (int r = 0; r < ring.Count; r++)
                {
                    int count = 0;
                    for (int c = 0; c < size; c++) sums[c] = 0;
                    foreach (var n in Neighbours(width, height, ring[r]))
                        if (filled[n])
                        {
                            count++;
                            for (int c = 0; c < size; c++) sums[c] += pixels[n / width * stride + n % width * size + c];
                        }
                    for (int c = 0; c < size; c++) colours[r * size + c] = (byte)(sums[c] / count);
                }
                var next = new List<int>();
                for (int r = 0; r < ring.Count; r++)
                {
                    int i = ring[r];
                    filled[i] = true;
                    for (int c = 0; c < size; c++) pixels[i / width * stride + i % width * size + c] = colours[r * size + c];
                    foreach (var n in Neighbours(width, height, i))
                        if (!filled[n] && !queued[n])
                        {
                            queued[n] = true;
                            next.Add(n);
                        }
                }
                ring = next;
            }
            Write(item.Image, pixels);
        }

        static bool HasFilledNeighbour(bool[] filled, int width, int height, int index)
        {
            foreach (var n in Neighbours(width, height, index))
                if (filled[n]) return true;
            return false;
        }

        static IEnumerable<int> Neighbours(int width, int height, int index)
        {
            int x = index % width, y = index / width;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if ((dx != 0 || dy != 0) && x + dx >= 0 && x + dx < width && y + dy >= 0 && y + dy < height)
                        yield return (y + dy) * width + x + dx;
        }

        static byte[] Read(Bitmap bitmap, out int stride)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            stride = data.Stride;
            var bytes = new byte[stride * bitmap.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            bitmap.UnlockBits(data);
            return bytes;
        }

        static void Write(Bitmap bitmap, byte[] bytes)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bitmap.UnlockBits(data);
        }
    }
}
