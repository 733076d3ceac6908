/*
 * Asset that holds only a reference to one mesh.
 */
using UnityEngine;

public class MeshRef : ScriptableObject
{
	public Mesh mMesh;
}
