/*
 * Looks assets up by name, each with one Xpq3AssetInfo cached in infos that holds the committed
 * result. Load and ABLoadText finish a load on the calling thread through LoadResult, while
 * LoadAsyncBoost hands back a reference-counted Request that is either already done or a pending
 * one shared through the worker. Names ending in .json, .txt, .lua or .bytes become data requests
 * whose raw bytes are turned into a TextAsset in TextRequest.OnMain. Every other name is an asset
 * bundle file that is loaded and then advanced by DoUpdateRequests. Done commits the bundle's
 * asset into the info and releases the request's own reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Waste.PkgTools;
using BundleRequest = Waste.AssetBundleWorker.BundleRequest;

namespace Waste
{
	// Assets by name (a path under AssetBundleUri.m_asset_path): text through raw package reads on the worker threads, the rest from bundles.
	public static class AssetBundleManager
	{
		/// <summary>
		/// One per name in infos; result stays null until Commit, after which every load of that
		/// name returns it directly.
		/// </summary>
		public class Xpq3AssetInfo
		{
			public string name;
			internal object result;

			// Stores the loaded asset, resolving the references it carries.
			public object Commit(object result)
			{
				// A MaterialRef becomes the Material it loads for this name and a MeshRef its
				// mesh; a prefab carrying a PrefabRef is stored as it is, after PreLoad runs.
				if (result is MaterialRef mat)
					result = mat.Load(name);
				else if (result is MeshRef mesh)
					result = mesh.mMesh;
				else if (result is GameObject go && go.GetComponent<PrefabRef>() is PrefabRef pr)
					pr.PreLoad();
				return this.result = result;
			}
		}

		public class RawAsset_Text
		{
			public TextAsset asset;
		}

		class TextRequest : AssetBundleWorker.DataRequest
		{
			public override void OnMain()
			{
				// size bytes are decoded as UTF-8, and the asset takes the bare file name:
				// "scenes/town/index.json" gives "index". Without data, result is not set here.
				if (rawPtr != IntPtr.Zero)
					result = new RawAsset_Text{asset = new TextAsset(Marshal.PtrToStringUTF8(rawPtr, size)){name = Path.GetFileNameWithoutExtension(assetInfo.name)}};
			}
		}

		/// <summary>
		/// While forceSync is on, LoadAsyncBoost loads at once on this thread; forceSyncCount
		/// counts those loads.
		/// </summary>
		public static bool forceSync;
		public static int forceSyncCount;
		public static readonly List<AssetBundle> assetBundlesLoaded = new List<AssetBundle>();
		static readonly Dictionary<string, Xpq3AssetInfo> infos = new Dictionary<string, Xpq3AssetInfo>();
		static readonly Stack<BundleRequest> pool = new Stack<BundleRequest>();
		/// <summary>
		/// Keeps one string per (file, ext) pair, so repeated ABLoadText calls build no new
		/// strings.
		/// </summary>
		static readonly Dictionary<(string, string), string> concats = new Dictionary<(string, string), string>();
		static AsyncOperation unloadOp;

		/// <summary>
		/// True while the last UnloadUnusedAssets operation is still running.
		/// </summary>
		public static bool unloadUnusedAssetsPosted { get { return unloadOp != null && !unloadOp.isDone; } }
		public static bool anyLoading { get { return SceneLoad.IsLoading || AssetBundleWorker.mInstance.activeRequests.Count > 0; } }

		public static T Load<T>(string name) where T : UnityEngine.Object
		{
			var result = LoadResult(GetInfo(name));
			if (result == null)
				FWDebugUtil.LogError("AssetBundleManager.Load : missing asset {0}", name);
			// A text result is unwrapped to its TextAsset; a result that is not a T also gives
			// null, without the missing-asset log.
			var text = result as RawAsset_Text;
			return (text != null ? text.asset : result) as T;
		}

		// The caller holds one reference to the request and Releases it.
		public static Request LoadAsyncBoost(string name)
		{
			var info = GetInfo(name);
			// With forceSync, the asset is loaded now and control falls through to a finished
			// request; a load that finds nothing gives a finished request whose asset is null.
			if (forceSync && info.result == null)
			{
				forceSyncCount++;
				LoadResult(info);
			}
			else if (info.result == null)
			{
				// A request already in flight for this asset is shared, else a new async one is
				// posted; the caller's reference is added on top of any the request already holds.
				var req = AssetBundleWorker.FindRequest(info) ?? Post(info, true);
				req.refCount++;
				return req;
			}
			// Already loaded: a pooled request is handed back marked done, holding only the
			// caller's reference.
			var done = TakeRequest(info);
			done.assetObj = info.result;
			done.assetIsDone = true;
			done.refCount = 1;
			return done;
		}

		public static string ABLoadText(string file, string ext)
		{
			// For example ("scenes/town/index", ".json") loads scenes/town/index.json; the answer
			// is null when nothing is found or the result is not text.
			var text = LoadResult(GetInfo(CacheConcat(file, ext))) as RawAsset_Text;
			return text != null ? text.asset.text : null;
		}

		public static string CacheConcat(string a, string b)
		{
			string s;
			if (!concats.TryGetValue((a, b), out s))
				concats[(a, b)] = s = a + b;
			return s;
		}

		public static void UnloadUnusedAssets() { unloadOp = Resources.UnloadUnusedAssets(); }

		public static void ValidateAssetInfos()
		{
			foreach (var entry in infos)
			{
				var obj = entry.Value.result as UnityEngine.Object;
				// A destroyed Unity object compares equal to null while the reference is still
				// set, so its entry is dropped and the name loads again on its next request.
				if ((object)obj != null && obj == null)
					infos.Remove(entry.Key);
			}
		}

		// Moves posted bundle requests on: bundle created → asset loading → done.
		public static void DoUpdateRequests()
		{
			var list = AssetBundleWorker.mInstance.bundleRequests;
			// Backwards, as finished requests leave the list (commits may finish others too).
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (i >= list.Count)
					continue;
				var req = list[i];
				if (req.state == BundleRequest.State.BundleCreate && req.bundleReq.isDone)
				{
					var ab = req.bundleReq.assetBundle;
					// The bundle file did not open: the request finishes with no asset.
					if (ab == null)
						Done(req, null, null);
					else
					{
						// The asset is looked up inside the bundle under the same name as the
						// bundle's file.
						req.assetReq = ab.LoadAssetAsync(req.assetInfo.name);
						req.state = BundleRequest.State.BundleLoad;
					}
				}
				else if (req.state == BundleRequest.State.BundleLoad && req.assetReq.isDone)
					Done(req, req.bundleReq.assetBundle, ((AssetBundleRequest)req.assetReq).asset);
			}
		}

		/// <summary>
		/// Requests put here are handed out again by TakeRequest.
		/// </summary>
		internal static void PutRequest(BundleRequest req) { pool.Push(req); }

		/// <summary>
		/// Gives the byte count and an unmanaged buffer, or zero and a zero pointer when the file
		/// is missing or unreadable; PkgFunctions.destroyBuffer frees the buffer.
		/// </summary>
		public static int LoadPackageRawAsync(Xpq3AssetInfo info, out IntPtr ptr)
		{
			return PkgFunctions.readFile(FilePath(info), out ptr);
		}

		/// <summary>
		/// For example, with the asset folder "/data", "scenes/town/index.json" maps to
		/// "/data/scenes/town/index.json".
		/// </summary>
		static string FilePath(Xpq3AssetInfo info) { return Path.Combine(AssetBundleUri.m_asset_path, info.name); }

		static Xpq3AssetInfo GetInfo(string name)
		{
			Xpq3AssetInfo info;
			if (!infos.TryGetValue(name, out info))
				infos[name] = info = new Xpq3AssetInfo{name = name};
			return info;
		}

		static BundleRequest TakeRequest(Xpq3AssetInfo info)
		{
			// Only assetInfo is set here; each caller sets the state, refCount and results it
			// needs.
			var req = pool.Count > 0 ? pool.Pop() : new BundleRequest();
			req.assetInfo = info;
			return req;
		}

		// A bundle request holds a reference of its own until done; only async ones are posted to the worker.
		static Request Post(Xpq3AssetInfo info, bool async)
		{
			// Text names take the data path whether or not async is asked, and LoadResult then
			// waits for them.
			switch (Path.GetExtension(info.name))
			{
			case ".json": case ".txt": case ".lua": case ".bytes":
				var data = new TextRequest{assetInfo = info};
				AssetBundleWorker.PostDataRequest(data);
				return data;
			}
			var req = TakeRequest(info);
			req.refCount = 1;
			// A sync request is not posted; LoadResult loads its bundle itself.
			if (async)
			{
				req.bundleReq = AssetBundle.LoadFromFileAsync(FilePath(info));
				req.state = BundleRequest.State.BundleCreate;
				AssetBundleWorker.PostBundleRequest(req);
			}
			return req;
		}

		// The committed result; a pending request for it, or a new one, is finished first on this thread.
		static object LoadResult(Xpq3AssetInfo info)
		{
			if (info.result != null)
				return info.result;
			var req = AssetBundleWorker.FindRequest(info) ?? Post(info, false);
			var bundle = req as BundleRequest;
			if (bundle == null)
			{
				// Flushes the worker until FindRequest no longer returns this request, that is
				// until the data request has finished.
				while (AssetBundleWorker.FindRequest(info) == req)
					AssetBundleWorker.Flush(100);
			}
			else
			{
				// A request already past bundle creation reuses its bundle; otherwise the bundle
				// file is loaded now, on this thread.
				var ab = bundle.state == BundleRequest.State.BundleLoad ? bundle.bundleReq.assetBundle : AssetBundle.LoadFromFile(FilePath(info));
				Done(bundle, ab, ab != null ? ab.LoadAsset(info.name) : null);
			}
			return info.result;
		}

		static void Done(BundleRequest req, AssetBundle ab, UnityEngine.Object obj)
		{
			var worker = AssetBundleWorker.mInstance;
			// Leaves both worker lists, so FindRequest no longer returns it and anyLoading can
			// turn false.
			worker.bundleRequests.Remove(req);
			worker.activeRequests.Remove(req.assetInfo);
			if (ab != null)
				assetBundlesLoaded.Add(ab);
			req.state = BundleRequest.State.None;
			req.LoadAsset(obj);
			// Commit stores the resolved asset in the info, so later loads of the name return it
			// without a request.
			req.assetObj = req.assetInfo.Commit(req.assetObj);
			req.assetIsDone = true;
			// Drops the reference that Post gave the request; when no caller holds one, this
			// disposes it.
			req.Release();
		}
	}
}
