using System;

namespace Waste
{
	public abstract class Request
	{
		public AssetBundleManager.Xpq3AssetInfo assetInfo;
		public abstract bool isDone { get; }
		public abstract object data { get; }
		public abstract UnityEngine.Object asset { get; }
		public void Clear() { assetInfo = null; }
		protected virtual void OnDispose() { }
		public void Release() { throw new NotImplementedException("issue: Asset loading (Waste)"); }
	}
}
