/*
 * Keeps captured portal images per world and per portal pose, both in memory and as gzip files
 * under the BepInEx config folder. Initialize sets the folder path and must run before saving or
 * loading, since ImagesPath is null until then; it then reads the stored files on a worker thread.
 * SavePortalImageCompressed encodes textures to JPG across frames as a coroutine, keeps the
 * textures in memory and writes the file in the background, while GetPortalImage reads only the
 * in-memory dictionary. JPG encoding and decoding reach Unity's ImageConversion class through
 * reflection.
 */
using BepInEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using PortalPlane.YAML;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;
using System.Reflection;

namespace PortalPlane.Core
{
	public static class Cache
	{
		private static string? ImagesPath = null;
		/// <summary>
		/// The outer key is the MD5 of the world seed name and the inner key the MD5 of the pose
		/// string; the same two hashes name the directory and the .bin file on disk, which is how
		/// LoadCachedImages rebuilds both keys from paths alone.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<string, List<UnityEngine.Texture2D>>> portalImageCache = new();
        /// <summary>
        /// Both stay null if the type or a method cannot be found; the wrappers below then return
        /// an empty array or false instead of throwing.
        /// </summary>
        private static MethodInfo encodeToJPGMethod;
        private static MethodInfo loadImageMethod;

        public static void Initialize()
		{
			ImagesPath = Path.Combine(Paths.ConfigPath, "WelriDor", "PortalPlane", "Cache");

            if (!Directory.Exists(ImagesPath))
				Directory.CreateDirectory(ImagesPath);

            InitializeImageConversionReflection();
            Task.Run(() => LoadCachedImages());
        }

        private static void InitializeImageConversionReflection()
        {
            try
            {
                // Resolved by assembly-qualified name at runtime, so a missing module leaves the
                // Type null rather than stopping this class from loading.
                Type imageConversionType = System.Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                if (imageConversionType != null)
                {
                    encodeToJPGMethod = imageConversionType.GetMethod("EncodeToJPG", new[] { typeof(UnityEngine.Texture2D), typeof(int) });
                    loadImageMethod = imageConversionType.GetMethod("LoadImage", new[] { typeof(UnityEngine.Texture2D), typeof(byte[]) });
                }
            }
            catch { }
        }

        private static byte[] EncodeToJPG(UnityEngine.Texture2D texture, int quality)
        {
            if (encodeToJPGMethod != null)
            {
                return (byte[])encodeToJPGMethod.Invoke(null, new object[] { texture, quality });
            }
            return new byte[0];
        }

        private static bool LoadImage(UnityEngine.Texture2D texture, byte[] data)
        {
            if (loadImageMethod != null)
            {
                return (bool)loadImageMethod.Invoke(null, new object[] { texture, data });
            }
            return false;
        }

        public static List<UnityEngine.Texture2D> GetPortalImage(World world, ZDO zdo)
		{
			Vector3 pos = zdo.m_position;
			Vector3 rot = zdo.m_rotation;
			// Three decimals in invariant culture keep the key the same across locales; position
			// (1, 2, 3) with rotation (0, 90, 0) gives "1.000,2.000,3.000|0.000,90.000,0.000".
			// Poses that round to the same three decimals share an entry, and the string must
			// match the one built in SavePortalImageCompressed exactly.
			string poseKey = FormattableString.Invariant($"{pos.x:F3},{pos.y:F3},{pos.z:F3}|{rot.x:F3},{rot.y:F3},{rot.z:F3}");

			string worldHash = ToMD5Hash(world.m_seedName);
			if (portalImageCache.TryGetValue(worldHash, out var worldCache))
			{
				string fileHash = ToMD5Hash(poseKey);
				if (worldCache.TryGetValue(fileHash, out var tex))
					return tex;
			}

			// Null, not an empty list, when either the world or the pose has no entry.
			return null;
		}

		public static IEnumerator SavePortalImageCompressed(World world, ZDO zdo, UnityEngine.Texture2D[] renderTextures)
		{
			Vector3 pos = zdo.m_position;
			Vector3 rot = zdo.m_rotation;
			string poseKey = FormattableString.Invariant($"{pos.x:F3},{pos.y:F3},{pos.z:F3}|{rot.x:F3},{rot.y:F3},{rot.z:F3}");
			string worldHash = ToMD5Hash(world.m_seedName);
			string fileHash = ToMD5Hash(poseKey);

			if (!portalImageCache.ContainsKey(worldHash))
				portalImageCache[worldHash] = new Dictionary<string, List<UnityEngine.Texture2D>>();

			List<byte[]> encodedBytes = new List<byte[]>();
			foreach (var tex in renderTextures)
			{
				// Quality 90; if the reflection lookup failed this adds an empty array, which is
				// still written to disk with length 0.
				encodedBytes.Add(EncodeToJPG(tex, 90));

                // Waits three frames after each encode so that encoding several textures does not
                // all fall into a single frame.
                yield return null;
				yield return null;
				yield return null;
            }

            // The in-memory cache keeps the given textures, not decoded JPGs; only disk holds the
            // compressed copy. The set of an earlier capture is destroyed.
            if (portalImageCache[worldHash].TryGetValue(fileHash, out var previous))
                foreach (var tex in previous) UnityEngine.Object.Destroy(tex);
            portalImageCache[worldHash][fileHash] = new List<UnityEngine.Texture2D>(renderTextures);

			// The write runs on a worker thread and the coroutine does not wait for it;
			// FileMode.Create replaces any earlier file for the same pose.
			Task.Run(() =>
			{
				string worldDir = Path.Combine(ImagesPath, worldHash);
				if (!Directory.Exists(worldDir))
					Directory.CreateDirectory(worldDir);

				string filePath = Path.Combine(worldDir, fileHash + ".bin");
				using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				using (var gzipStream = new GZipStream(fileStream, CompressionLevel.Optimal))
				using (var writer = new BinaryWriter(gzipStream))
				{
					// Layout, read back the same way by LoadCachedImages: an Int32 image count,
					// then for each image an Int32 byte length followed by the bytes, all inside
					// one gzip stream.
					writer.Write(encodedBytes.Count);
					foreach (byte[] bytes in encodedBytes)
					{
						writer.Write(bytes.Length);
						writer.Write(bytes);
					}
				}
			});
		}

		private static void LoadCachedImages()
		{
			try
			{
				// Reading and decompressing run on the worker thread started by Initialize; an
				// exception from any file ends the whole scan and is only logged as a warning.
				string[] worldDirs = Directory.GetDirectories(ImagesPath);
				foreach (string worldDir in worldDirs)
				{
					string worldHash = Path.GetFileName(worldDir);
					string[] files = Directory.GetFiles(worldDir, "*.bin");
					Dictionary<string, byte[][]> portalData = new();

					foreach (string file in files)
					{
						string fileHash = Path.GetFileNameWithoutExtension(file);
						using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
						using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
						using (var reader = new BinaryReader(gzipStream))
						{
							int count = reader.ReadInt32();
							byte[][] textures = new byte[count][];
							for (int i = 0; i < count; i++)
							{
								int length = reader.ReadInt32();
								textures[i] = reader.ReadBytes(length);
							}
							portalData[fileHash] = textures;
						}
					}

					// Textures are created inside StartSyncInvoke, which runs the action on
					// Unity's main thread, where Unity objects must be made. Each world's new
					// dictionary replaces whatever the cache held for that world.
					BepInEx.ThreadingHelper.Instance.StartSyncInvoke(() =>
					{
						var dict = new Dictionary<string, List<UnityEngine.Texture2D>>();
						foreach (var kvp in portalData)
						{
							var list = new List<UnityEngine.Texture2D>();
							foreach (byte[] jpgData in kvp.Value)
							{
								// The 2x2 size is a placeholder that LoadImage resizes to the
								// decoded dimensions; the texture is added to the list whether or
								// not decoding succeeds.
								UnityEngine.Texture2D tex = new UnityEngine.Texture2D(2, 2);
								LoadImage(tex, jpgData);
								list.Add(tex);
							}
							dict[kvp.Key] = list;
						}
						portalImageCache[worldHash] = dict;
					});
				}
			}
			catch (Exception ex)
			{
				PortalPlanePlugin.PortalPlaneLogger.LogWarning($"Failed to load portal images from cache: {ex.Message}");
			}
		}

		private static string ToMD5Hash(string input)
		{
			using var md5 = MD5.Create();
			byte[] inputBytes = Encoding.UTF8.GetBytes(input);
			byte[] hashBytes = md5.ComputeHash(inputBytes);
			// Uppercase hex without dashes, 32 characters for the 16-byte digest, so it works as a
			// directory or file name.
			return BitConverter.ToString(hashBytes).Replace("-", "");
		}
	}
}
