namespace Waste
{
	public static class AssetBundleUri
	{
		public static bool m_abnote_enable;
		public static string m_app_platform = "";
	}
}
