// Stand-in for the Unity engine's image conversion module (assembly UnityEngine.ImageConversionModule):
// JPEG encoding with StbImageWriteSharp and PNG/JPEG decoding with StbImageSharp.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public static class ImageConversion
	{
		/// <summary>Encodes the texture's pixels as a JPEG; rows are written top first, as files keep them.</summary>
		public static byte[] EncodeToJPG(this Texture2D tex, int quality)
		{
			Color32[] pixels = tex.GetPixels32();
			byte[] rgb = new byte[tex.width * tex.height * 3];
			for (int y = 0; y < tex.height; y++)
			for (int x = 0; x < tex.width; x++)
			{
				Color32 c = pixels[(tex.height - 1 - y) * tex.width + x];
				int i = (y * tex.width + x) * 3;
				rgb[i] = c.r; rgb[i + 1] = c.g; rgb[i + 2] = c.b;
			}
			using var stream = new MemoryStream();
			new ImageWriter().WriteJpg(rgb, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
			return stream.ToArray();
		}

		/// <summary>Decodes a PNG or JPEG into the texture, resizing it to the image; false when the data is no image.</summary>
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			ImageResult image;
			try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch { return false; }
			if (image == null) return false;
			var pixels = new Color32[image.Width * image.Height];
			for (int y = 0; y < image.Height; y++)
			for (int x = 0; x < image.Width; x++)
			{
				int i = (y * image.Width + x) * 4;
				pixels[(image.Height - 1 - y) * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
			}
			tex.Reinitialize(image.Width, image.Height);
			tex.SetPixels32(pixels);
			tex.Apply();
			return true;
		}
	}
}
