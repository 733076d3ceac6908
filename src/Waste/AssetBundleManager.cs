using System;
using System.Collections.Generic;
using UnityEngine;

namespace Waste
{
	public static class AssetBundleManager
	{
		const string TODO = "issue: Asset loading (Waste)";
		public class Xpq3AssetInfo
		{
			public string name;
			public object Commit(object result) { throw new NotImplementedException(TODO); }
		}
		public class RawAsset_Text
		{
			public TextAsset asset;
		}
		public static bool forceSync;
		public static int forceSyncCount;
		public static bool unloadUnusedAssetsPosted { get { throw new NotImplementedException(TODO); } }
		public static bool anyLoading { get { throw new NotImplementedException(TODO); } }
		public static List<AssetBundle> assetBundlesLoaded { get { throw new NotImplementedException(TODO); } }
		public static T Load<T>(string name) where T : UnityEngine.Object { throw new NotImplementedException(TODO); }
		public static Request LoadAsyncBoost(string name) { throw new NotImplementedException(TODO); }
		public static string ABLoadText(string file, string ext) { throw new NotImplementedException(TODO); }
		public static string CacheConcat(string a, string b) { throw new NotImplementedException(TODO); }
		public static void UnloadUnusedAssets() { throw new NotImplementedException(TODO); }
		public static void ValidateAssetInfos() { throw new NotImplementedException(TODO); }
		public static void DoUpdateRequests() { throw new NotImplementedException(TODO); }
		internal static void PutRequest(AssetBundleWorker.BundleRequest req) { throw new NotImplementedException(TODO); }
		public static int LoadPackageRawAsync(Xpq3AssetInfo info, out IntPtr ptr) { throw new NotImplementedException(TODO); }
	}
}
