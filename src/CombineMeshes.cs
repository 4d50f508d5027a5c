/*
 * Merges the meshes of all child objects into one mesh on this object, then removes the script.
 * Initialize adds a MeshFilter and MeshRenderer, combines every child filter's mesh, hides the
 * child renderers and copies a child material onto the new renderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombineMeshes : MonoBehaviour {

	private MeshFilter meshFilter;
	private MeshRenderer renderer;

	public void Initialize () {
		AddComponents();
		FindAndCombineMeshes();
		
		// The component only does this one-time merge, so it destroys itself once the work is
		// done.
		Destroy(this);
	}

	private void AddComponents()
	{
		meshFilter = gameObject.AddComponent<MeshFilter>();
		renderer = gameObject.AddComponent<MeshRenderer>();
	}

	private void FindAndCombineMeshes()
	{
		Vector3 parentOriginalPosition = transform.position;
		// The parent is moved to the origin so the children's world matrices become offsets from
		// the parent; it is moved back after combining.
		transform.position = Vector3.zero;

		List<MeshFilter> meshes = new List<MeshFilter>(GetComponentsInChildren<MeshFilter>());
		// The filter just added to this object would otherwise combine its own still-empty mesh
		// into the result.
		meshes.RemoveAll(obj => obj == null || obj == this.meshFilter);

		CombineInstance[] combine = new CombineInstance[meshes.Count];
		for (int i = 0; i < meshes.Count; i++)
		{
			combine[i].mesh = meshes[i].mesh;
			combine[i].transform = meshes[i].transform.localToWorldMatrix;

			MeshRenderer mr = meshes[i].GetComponent<MeshRenderer>();
			if (mr != null)
			{
				// Every child with a renderer overwrites this, so the combined mesh ends up with
				// the material of the last such child.
				renderer.material = mr.material;
				mr.enabled = false;
			}
		}
		meshFilter.mesh = new Mesh();
		meshFilter.mesh.CombineMeshes(combine);
		transform.position = parentOriginalPosition;
	}
}
