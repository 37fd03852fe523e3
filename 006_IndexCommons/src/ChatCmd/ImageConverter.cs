/*
 * Reads an image from bytes with System.Drawing and fits it inside separate limits for its long
 * and short side. GetConvertedDimensions only reports the width and height the image would get.
 * ConvertToJpg resizes the image when needed and re-encodes it as JPEG at the given quality. Both
 * use RecalculateLongShort, which scales both sides by one factor so the aspect ratio is kept.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ChatCmd;
internal class ImageConverter
{
	public static (int, int) GetConvertedDimensions(byte[] image, int maxLongSide = 65536, int maxShortSide = 65536) {
		using MemoryStream memoryStream = new MemoryStream(image);
		using Bitmap img = new Bitmap(memoryStream);

		var (width, height) = (img.Width, img.Height);

		// A square image takes the else branch, and the result is mapped from long/short back to
		// width/height.
		if (width > height) {
			var (longside, shortside) = (width, height);
			RecalculateLongShort(ref longside, ref shortside, maxLongSide, maxShortSide);
			return (longside, shortside);
		} else {
			var (longside, shortside) = (height, width);
			RecalculateLongShort(ref longside, ref shortside, maxLongSide, maxShortSide);
			return (shortside, longside);
		}
	}

	public static (byte[] bytes, int, int) ConvertToJpg(byte[] image, long quality, int maxLongSide = 65536, int maxShortSide = 65536) {
		Bitmap img = null;
		MemoryStream ms = new MemoryStream(image);
		img = new Bitmap(ms);

		var (width, height) = (img.Width, img.Height);

		if (width > height) {
			var (longside, shortside) = (width, height);
			// The image is resized only when RecalculateLongShort reports a change; otherwise the
			// decoded bitmap is encoded unchanged.
			if (RecalculateLongShort(ref longside, ref shortside, maxLongSide, maxShortSide)) {
				img = ResizeImage(img, longside, shortside);
			}
		} else {
			var (longside, shortside) = (height, width);
			if (RecalculateLongShort(ref longside, ref shortside, maxLongSide, maxShortSide)) {
				img = ResizeImage(img, shortside, longside);
			}
		}


		var myEncoder = System.Drawing.Imaging.Encoder.Quality;
		var myEncoderParameter = new EncoderParameter(myEncoder, quality);
		var myEncoderParameters = new EncoderParameters(1);
		myEncoderParameters.Param[0] = myEncoderParameter;
		var jpgEncoder = GetEncoder(ImageFormat.Jpeg);

		// The returned width and height come from the bitmap that is actually saved, so they match
		// the encoded JPEG.
		using (var m = new MemoryStream()) {
			img.Save(m, jpgEncoder, myEncoderParameters);
			return (m.ToArray(), img.Width, img.Height);
		}
	}

	/// <summary>
	/// Returns true only when it shrank the sides; images are never enlarged. The smaller of the
	/// two ratios wins, e.g. 4000x3000 with limits 2048/2048 gives 0.512 and 0.683, so 0.512 is
	/// used and the result is 2048x1536.
	/// </summary>
	private static bool RecalculateLongShort(ref int longside, ref int shortside, int maxLongSide, int maxShortSide) {
		if (longside > maxLongSide || shortside > maxShortSide) {
			double xefact = (double)maxLongSide / (double)longside;
			double yefact = (double)maxShortSide / (double)shortside;
			var scale = Math.Min(xefact, yefact);
			if (scale >= 1) return false;

			longside = (int)Math.Round(longside * scale);
			shortside = (int)Math.Round(shortside * scale);
			return true;
		}

		return false;
	}

	private static Bitmap ResizeImage(Image image, int width, int height) {
		var destRect = new Rectangle(0, 0, width, height);
		var destImage = new Bitmap(width, height);

		destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

		using (var graphics = Graphics.FromImage(destImage)) {
			// SourceCopy overwrites destination pixels instead of blending them with the empty new
			// bitmap.
			graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

			using (var wrapMode = new ImageAttributes()) {
				// Mirrored tiling at the borders keeps bicubic sampling from pulling in empty
				// pixels along the edges.
				wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
				graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
			}
		}

		return destImage;
	}

	private static ImageCodecInfo GetEncoder(ImageFormat format) {
		// Linear search for the codec whose FormatID matches the format; returns null if none
		// matches.
		ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
		foreach (ImageCodecInfo codec in codecs) {
			if (codec.FormatID == format.Guid) {
				return codec;
			}
		}
		return null;
	}
}
