/*
 * Static folder prefixes. PrefabRef uses the material and mesh ones to build asset paths.
 */
namespace Waste
{
	public class SceneRefPath
	{
		public static string TexRefPath = "Assets/Artists/Scene/_Texture/";
		public static string MatRefPath = "Assets/Artists/Scene/_Material/";
		public static string FbxRefPath = "Assets/Artists/Scene/_Mesh/";
	}
}
