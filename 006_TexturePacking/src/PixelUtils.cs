using System;
using System.Runtime.InteropServices;
using OpenCvSharp;

namespace TexturePacking
{
	/// <summary>
	/// Pixel operations of the packing jobs. Channels stay 8-bit; alpha masks in high precision are
	/// 32-bit float from 0 to 1.
	/// </summary>
	public static class PixelUtils
	{
		static readonly float[] m_toLinear = new float[256];
		static readonly byte[] m_toLinear8 = new byte[256];
		static readonly byte[] m_toSrgb8 = new byte[256];

		static PixelUtils()
		{
			for (int i = 0; i < 256; i++)
			{
				m_toLinear[i] = ToLinear(i / 255f);
				m_toLinear8[i] = ToByte(m_toLinear[i]);
				m_toSrgb8[i] = ToByte(ToSrgb(i / 255f));
			}
		}

		static float ToLinear(float c)
		{
			return c <= 0.04045f ? c / 12.92f : (float)Math.Pow((c + 0.055f) / 1.055f, 2.4);
		}

		static float ToSrgb(float c)
		{
			return c <= 0.0031308f ? c * 12.92f : 1.055f * (float)Math.Pow(c, 1 / 2.4) - 0.055f;
		}

		static byte ToByte(float c)
		{
			return (byte)Math.Round(Math.Min(1f, Math.Max(0f, c)) * 255);
		}

		/// <summary>
		/// One 8-bit channel of the file. A file without an alpha channel gives its grey values as A.
		/// </summary>
		public static Mat CreateSingleChannel(string file, ChannelMode mode)
		{
			if (mode == ChannelMode.R || mode == ChannelMode.G || mode == ChannelMode.B)
				// OpenCV keeps the channels in BGR order.
				return new Mat(file, ImreadModes.Color).ExtractChannel(mode == ChannelMode.B ? 0 : mode == ChannelMode.G ? 1 : 2);
			if (mode == ChannelMode.A)
			{
				var image = new Mat(file, ImreadModes.Unchanged);
				if (image.Channels() == 4 && image.Depth() == MatType.CV_8U)
					return image.ExtractChannel(3);
			}
			return new Mat(file, ImreadModes.Grayscale);
		}

		public static void ConvertToLinearRGB(Mat mat)
		{
			Cv2.LUT(mat, m_toLinear8, mat);
		}

		public static void ConvertToSRGB(Mat mat)
		{
			Cv2.LUT(mat, m_toSrgb8, mat);
		}

		public static void ConvertSingleChannelToHighP(ref Mat mat)
		{
			var result = new Mat();
			mat.ConvertTo(result, MatType.CV_32FC1, 1 / 255.0);
			mat = result;
		}

		public static void ConvertToLinearRGBSingleChannelHighP(ref Mat mat)
		{
			var result = new Mat();
			Cv2.LUT(mat, Mat.FromPixelData(1, 256, MatType.CV_32FC1, m_toLinear), result);
			mat = result;
		}

		public static void PremultiplyAlphaRGB(Mat rgb, bool linearSpace, Mat alphaMask)
		{
			Premultiply(rgb, linearSpace, alphaMask);
		}

		public static void PremultiplyAlphaSingleChannel(Mat channel, bool linearSpace, Mat alphaMask)
		{
			Premultiply(channel, linearSpace, alphaMask);
		}

		/// <summary>
		/// Multiplies in linear space by the high-precision mask, resized to the image when the sizes
		/// differ; sRGB data goes back to sRGB.
		/// </summary>
		static void Premultiply(Mat image, bool linearSpace, Mat alphaMask)
		{
			var mask = alphaMask.Size() == image.Size() ? alphaMask : alphaMask.Resize(image.Size(), 0, 0, InterpolationFlags.Linear);
			var alpha = new float[mask.Total()];
			Marshal.Copy(mask.Data, alpha, 0, alpha.Length);
			int channels = image.Channels();
			var pixels = new byte[image.Total() * channels];
			Marshal.Copy(image.Data, pixels, 0, pixels.Length);
			for (int i = 0; i < pixels.Length; i++)
			{
				float value = (linearSpace ? pixels[i] / 255f : m_toLinear[pixels[i]]) * alpha[i / channels];
				pixels[i] = ToByte(linearSpace ? value : ToSrgb(value));
			}
			Marshal.Copy(pixels, 0, image.Data, pixels.Length);
		}

		/// <summary>
		/// Texels above the threshold become opaque (255), the others transparent (0).
		/// </summary>
		public static void CreateCutoutAlpha(Mat mat, byte threshold)
		{
			Cv2.Threshold(mat, mat, threshold, 255, ThresholdTypes.Binary);
		}
	}
}
