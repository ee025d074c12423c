/*
 * Loads a Unity asset bundle from disk into a UGC record. A bundle named with a "/scenes" suffix
 * adds its scene paths. Any other bundle is scanned for a manifest, and each bundle the manifest
 * lists is loaded the same way from the same folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UGCUtils
{
	#region Public Properties
	public static List<UGCContentData> LoadedUGCContent = new List<UGCContentData>();
	#endregion

	public static void LoadAssetbundle(string path, string bundleName, UGCContentData _ugcData)
	{

		AssetBundle bundle = AssetBundle.LoadFromFile(path + "/" + bundleName);
		if (bundle == null)
		{
			// If the file cannot be loaded, it returns quietly and _ugcData is left unchanged.
			return;
		}

		try
		{
			if (bundleName.EndsWith("/scenes"))
			{
				// Each scenes bundle replaces the list, so only the last one loaded keeps its
				// paths.
				_ugcData.Scenes = new List<string>();
				var r = bundle.GetAllScenePaths();
				for (var i = 0; i < r.Length; i++)
				{
					_ugcData.Scenes.Add(r[i]);
				}
			}
			else
			{
				var assets = bundle.LoadAllAssets();

				foreach (var asset in assets)
				{
					Debug.Log("asset: " + asset.name + " " + asset);
					if (asset is AssetBundleManifest)
					{
						var man = asset as AssetBundleManifest;
						var strings = man.GetAllAssetBundles();

						for (var i = 0; i < strings.Length; i++)
						{
							Debug.Log(strings[i]);
							LoadAssetbundle(path, strings[i], _ugcData);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			throw ex;
		}

		// Scene bundles stay loaded, since Unity needs the bundle in memory to open its scenes.
		if (!bundleName.EndsWith("/scenes"))
			bundle.Unload(true);
	}
}
