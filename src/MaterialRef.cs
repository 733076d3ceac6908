/*
 * Keeps a material together with pairs of shader property key and texture asset name. Load fetches
 * each named texture through AssetBundleManager and sets it on that material.
 */
using UnityEngine;
using System;

public class MaterialRef : ScriptableObject
{
	[Serializable]
	public struct TextureData
	{
		public string mKey;
		public string mValue;
	}
	
	public Material mMaterial;
	public TextureData[] mTextures;
	
	/// <summary>
	/// This changes the referenced material asset itself and returns that same instance. A texture
	/// that fails to load is logged and skipped. A missing material gives null.
	/// </summary>
	internal Material Load(string name)
	{
        Material mat = this.mMaterial;
		if (mat == null)
        {
			FWDebugUtil.LogError("bad MaterialRef.mMaterial : {0} ", name);
            return null;
        }
        var len = this.mTextures.Length;
        for (int i = 0; i < len; i++)
        {
        	var textureData = this.mTextures[i];
            var tex = Waste.AssetBundleManager.Load<Texture>(textureData.mValue);
            if (tex)
            	mat.SetTexture(textureData.mKey, tex);
            else
            	FWDebugUtil.LogError("MaterialRef texture {0} is bad : {1}", textureData.mKey, name);
        }
        return mat;
    }
}
