using UnityEngine;

namespace Waste
{
	public static class AssetBundleUri
	{
		public static bool m_abnote_enable;
		public static string m_app_platform = "";
		/// <summary>The asset folder: an asset's name is its path under it, e.g. scenes/town/index.json.</summary>
		public static string m_asset_path = Application.streamingAssetsPath;
	}
}
