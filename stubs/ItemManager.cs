// Stand-in for the ItemManager library: asset bundles embedded in a plug-in.
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ItemManager;

public static class PrefabManager
{
	// The loaded bundle of that name, else the one embedded in the calling plug-in under the folder.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets")
	{
		AssetBundle loaded = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(bundle => bundle.name == assetBundleFileName);
		if (loaded) return loaded;

		Assembly assembly = Assembly.GetCallingAssembly();
		string resource = assembly.GetManifestResourceNames().Single(name => name.EndsWith($"{folderName}.{assetBundleFileName}"));
		return AssetBundle.LoadFromStream(assembly.GetManifestResourceStream(resource));
	}
}
