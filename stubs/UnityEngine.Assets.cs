// Stand-in for the Unity engine's asset types (the engine is not rebuilt): the asset kinds and the
// renderer, animation and particle components that the game's code touches, and AssetBundle, where
// a bundle is one file of the asset folder and its asset is a blank placeholder of the kind the
// file's extension names, named after the file, or a TextAsset holding the file's text.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Mesh : Object { public bool isReadable = true; }
    public class AnimationClip : Object { }
    public class RuntimeAnimatorController : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
        public void SetTexture(string name, Texture value) { mTextures[name] = value; }
        public Texture GetTexture(string name)
        {
            Texture t;
            mTextures.TryGetValue(name, out t);
            return t;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Renderer : Component { public Material sharedMaterial; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class ParticleSystemRenderer : Renderer { public Mesh mesh; }
    public class Animator : Behaviour { public RuntimeAnimatorController runtimeAnimatorController; }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        readonly Dictionary<string, AnimationClip> mClips = new Dictionary<string, AnimationClip>();
        public void AddClip(AnimationClip clip, string newName) { mClips[newName] = clip; }
    }

    public class ParticleSystem : Component
    {
        Mesh mShapeMesh;
        /// <summary>A module struct whose setters write through to its particle system.</summary>
        public struct ShapeModule
        {
            internal ParticleSystem mSystem;
            public Mesh mesh { get { return mSystem.mShapeMesh; } set { mSystem.mShapeMesh = value; } }
        }
        public ShapeModule shape { get { return new ShapeModule { mSystem = this }; } }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
        internal AssetBundleCreateRequest(Action work) : base(work) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        internal AssetBundleRequest(Action work) : base(work) { }
    }

    public static class Resources
    {
        /// <summary>
        /// This only runs a garbage collection, when the next frame step completes the operation.
        /// Unity also unloads the assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(GC.Collect); }
    }

    public class AssetBundle : Object
    {
        string mPath;
        readonly List<Object> mLoaded = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { mPath = path, name = Path.GetFileName(path) };
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest req = null;
            req = new AssetBundleCreateRequest(() => req.assetBundle = LoadFromFile(path));
            return req;
        }

        /// <summary>
        /// The name argument is ignored, and every call makes a new placeholder from the bundle's
        /// one file. Unity's LoadAsset returns the bundle's asset of that name, or null if it has
        /// none.
        /// </summary>
        public Object LoadAsset(string name)
        {
            var assetName = Path.GetFileNameWithoutExtension(mPath);
            Object asset;
            switch (Path.GetExtension(mPath).ToLowerInvariant())
            {
                case ".prefab": asset = new GameObject(assetName); break;
                case ".mat": asset = new Material(); break;
                case ".png": case ".jpg": case ".tga": case ".psd": asset = new Texture2D(); break;
                case ".fbx": case ".obj": case ".mesh": asset = new Mesh(); break;
                case ".anim": asset = new AnimationClip(); break;
                case ".controller": asset = new RuntimeAnimatorController(); break;
                default: asset = new TextAsset(File.ReadAllText(mPath)); break;
            }
            asset.name = assetName;
            mLoaded.Add(asset);
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            AssetBundleRequest req = null;
            req = new AssetBundleRequest(() => req.asset = LoadAsset(name));
            return req;
        }

        /// <summary>With true, the assets loaded from the bundle are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in mLoaded) Destroy(asset);
            mLoaded.Clear();
            Destroy(this);
        }
    }
}
