using UnityEngine;

/// <summary>
/// A widget whose material is set once its asset is loaded; PrefabRef fills it like a UITexture.
/// </summary>
public class NGUILazyTexture : MonoBehaviour
{
    public Material material;
}
