/*
 * Component that assigns assets to other components when PreLoad runs. For each ObjData entry it
 * builds an asset path from the type code, loads the asset through AssetBundleManager and hands it
 * to LoadData. LoadData casts the target and the asset to match that code. After one pass the
 * entries are dropped and the component removes itself.
 */
using UnityEngine;
using System;
using Waste;
using Object = UnityEngine.Object;

public class PrefabRef : MonoBehaviour
{
	[Serializable]
	public struct ObjData
	{
		public Object obj;
		public string fileUrl;
		public byte type;

		/// <summary>
		/// Material types pass MatRefPath and fileUrl to CacheConcat, and mesh types pass
		/// FbxRefPath. Other codes, such as Animator or NGUITexture, use fileUrl unchanged.
		/// </summary>
		public string fullName
		{
			get
			{
    			switch ((ObjType)this.type)
    			{
    			case ObjType.Material:
    			case ObjType.NGUIMaterial:
    				return AssetBundleManager.CacheConcat(SceneRefPath.MatRefPath, this.fileUrl);
				
    			case ObjType.MeshFilter:
    			case ObjType.SkinnedMesh:
    			case ObjType.ParticleMesh:
    			case ObjType.ParticleShapeMesh:
    				return AssetBundleManager.CacheConcat(SceneRefPath.FbxRefPath, this.fileUrl);

				default:
					return this.fileUrl;
    			}
			}
		}
	}
	
	public ObjData[] objData;

	/// <summary>
	/// type is an ObjType code. data must be the component that code expects, because each case
	/// casts with as and then uses the result directly. Texture (10) and codes not listed match no
	/// case and change nothing.
	/// </summary>
	public static void LoadData(Object data, int type, Object asset, string assetUri)
	{
		switch ((ObjType)type)
		{
		case ObjType.Material:
			(data as Renderer).sharedMaterial = asset as Material;
			break;
		case ObjType.MeshFilter:
			(data as MeshFilter).sharedMesh = asset as Mesh;
			break;
		case ObjType.Animator:
			(data as Animator).runtimeAnimatorController = asset as RuntimeAnimatorController;
			break;
		case ObjType.ParticleMesh:
        {
        	// 检查readable标志。。。。。。
            // 否则EffectSys线程调用Mesh.GetNormals崩溃
			var mesh = asset as Mesh;
			if (mesh.isReadable)
				(data as ParticleSystemRenderer).mesh = mesh;
			else
				FWDebugUtil.LogError("mesh depends by {0} is not readable : {1}", data.name, assetUri);
            break;
        }
		case ObjType.ParticleShapeMesh:
        {
            // ShapeModule is a struct that acts as a view onto the particle system, so setting
            // mesh on this local copy still changes the system.
            var shape = (data as ParticleSystem).shape;
            shape.mesh = asset as Mesh;
             break;
        }
		case ObjType.SkinnedMesh:
			(data as SkinnedMeshRenderer).sharedMesh = asset as Mesh;
			break;
		case ObjType.NGUITexture:
			(data as UITexture).mainTexture = asset as Texture;
			break;
		case ObjType.NGUIMaterial:
			if (data is UITexture)
            {
                UITexture texture = data as UITexture;
				texture.material = asset as Material;
            }
			else
            {
                NGUILazyTexture texture = data as NGUILazyTexture;
				texture.material = asset as Material;
            }
			break;
		case ObjType.AnimationAdd:
        {
			var anim = data as Animation;
			var clip = asset as AnimationClip;
			anim.AddClip(clip, clip.name);
			break;
        }
		// Like AnimationAdd, but it also makes the clip the default one that plays.
		case ObjType.Animation:
		{
			var anim = data as Animation;
			var clip = asset as AnimationClip;
            anim.clip = clip;
            anim.AddClip(clip, clip.name);
			break;
		}
		}
	}
	
	public enum ObjType : int
	{
		Material = 0,
		Animation = 1,
		MeshFilter = 2,
		Animator = 3,
		SkinnedMesh = 4,
		ParticleMesh = 5,
		NGUITexture = 7,
		AnimationAdd = 8,
		NGUIMaterial = 9,
		Texture = 10,
		ParticleShapeMesh = 11,
	}

	public void PreLoad()
	{
		for (int i = 0; i < this.objData.Length; i++)
		{
			string name = this.objData[i].fullName;
			Object asset = Waste.AssetBundleManager.Load<Object>(name);
			if (asset == null) 
            {
				FWDebugUtil.LogError("PrefabRef {0}: bad asset {1}", base.name, name);
				continue;
			}
			LoadData(this.objData[i].obj, this.objData[i].type, asset, name);
		}

		// 释放类管理内存
		this.objData = null;
		// Only this component is destroyed, not its GameObject, so a second PreLoad call cannot
		// happen on the same instance.
		GameObject.Destroy(this);
	}
}
