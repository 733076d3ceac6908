namespace Waste
{
	public abstract class Request
	{
		public AssetBundleManager.Xpq3AssetInfo assetInfo;
		internal int refCount;
		public abstract bool isDone { get; }
		public abstract object data { get; }
		public abstract UnityEngine.Object asset { get; }
		public void Clear() { assetInfo = null; }
		protected virtual void OnDispose() { }
		// Drops one reference; the last one disposes the request.
		public void Release() { if (--refCount == 0) OnDispose(); }
	}
}
