// Stand-in for the library ItemManager, which plug-ins carry inside themselves: loading an asset
// bundle that the plug-in embeds. Only the member the project calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ItemManager
{
	public static class PrefabManager
	{
		private static readonly Dictionary<string, AssetBundle> bundles = new();

		/// <summary>
		/// Loads the bundle embedded in the plug-in as "&lt;folder&gt;.&lt;file&gt;", once; later calls give
		/// back the same bundle.
		/// </summary>
		public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets")
		{
			if (bundles.TryGetValue(assetBundleFileName, out AssetBundle loaded)) return loaded;
			Assembly assembly = Assembly.GetExecutingAssembly();
			string resource = assembly.GetManifestResourceNames().SingleOrDefault(n => n.EndsWith($"{folderName}.{assetBundleFileName}"))
				?? throw new FileNotFoundException($"No embedded asset bundle {folderName}/{assetBundleFileName}");
			using Stream stream = assembly.GetManifestResourceStream(resource);
			return bundles[assetBundleFileName] = AssetBundle.LoadFromStream(stream);
		}
	}
}
