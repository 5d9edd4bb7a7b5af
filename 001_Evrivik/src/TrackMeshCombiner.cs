/*
 * Turns a brick's separately built visual pieces into renderable geometry on this object and
 * parents it under the spline's transform. MeshCombineTracks takes over the extruded track mesh
 * and its materials and stores the new renderer in brick.trackMesh. MeshCombineSupports gathers
 * the support pieces into one combined mesh behind brick.supportMesh and copies the track
 * renderer's material onto it, so the track call has to run first for the same brick. meshRenderer
 * points at whichever renderer the last of these two calls set up, and the enable/disable helpers
 * only toggle the renderer they are given.
 */
using UnityEngine;
using Dreamteck.Splines;
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;

public class TrackMeshCombiner : MonoBehaviour
{
	public MeshRenderer meshRenderer = new MeshRenderer();

    /// <summary>
    /// Adds a new MeshFilter and MeshRenderer to this object on every call, so it expects an object
    /// that has neither. The mesh and the material array are read from the ExtrudeMesh child found
    /// under visualComponentsObject, which must exist.
    /// </summary>
    public void MeshCombineTracks(GameObject visualComponentsObject, SplineComputer splineComp, bool worldPositionStays, CoasterBrick brick)
    {
        ExtrudeMesh extrudeComp = visualComponentsObject.GetComponentInChildren<ExtrudeMesh>();
        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        brick.trackMesh = gameObject.AddComponent<MeshRenderer>();
        meshRenderer = brick.trackMesh;
        meshFilter.mesh = extrudeComp.GetComponent<MeshFilter>().mesh;
        transform.SetParent(splineComp.transform, worldPositionStays);
        brick.trackMesh.materials = extrudeComp.GetComponent<MeshRenderer>().materials;
    }

    public void MeshCombineSupports(GameObject visualComponentsObject, SplineComputer splineComp, bool worldPositionStays, CoasterBrick brick)
    {
        CoasterSupportsManager csm = visualComponentsObject.GetComponentInChildren<CoasterSupportsManager>();
        int count = 0;
        List<GameObject> woodenSupportUnits = null;
        // Non-wooden coasters build their supports from posts, while wooden ones use the unit
        // objects the manager returns, each treated as one mesh.
        if (csm.CoasterType != CoasterTypeEnum.Wooden)
        {
            count = csm.MeshCount;
        }
        else
        {
            woodenSupportUnits = csm.GetWoodenSupportUnits();
            count = woodenSupportUnits.Count;
        }
        
        var combine = new List<CombineInstance>();

        MeshFilter meshFilter = new MeshFilter();
        if (csm.CoasterType != CoasterTypeEnum.Wooden)
        {
            List<Post> postList = csm.Posts;
            int index = 1;
            for (int i = 0, n = postList.Count; i < n; i++)
            {
                Post post = postList[i];
                // Only active posts contribute. Each one gives its post mesh and base mesh, plus
                // the corner mesh when that object is active in the hierarchy and the horizontal
                // mesh when one is assigned. Every piece keeps its own localToWorldMatrix, so the
                // combined mesh ends up in world coordinates.
                if (post.IsActive)
                {
                    meshFilter = post.PostObject.GetComponentInChildren<MeshFilter>();
                    Mesh mesh = meshFilter.mesh;
                    if (mesh != null)
                    {
                        var ai = new CombineInstance();
                        ai.mesh = mesh;
                        ai.transform = meshFilter.transform.localToWorldMatrix;
                        combine.Add(ai);
                    }
                    index++;

                    meshFilter = post.BaseObject.GetComponentInChildren<MeshFilter>();
                    mesh = meshFilter.mesh;
                    if (mesh != null)
                    {
                        var ai = new CombineInstance();
                        ai.mesh = mesh;
                        ai.transform = meshFilter.transform.localToWorldMatrix;
                        combine.Add(ai);
                    }
                    index++;

                    if (post.CornerObject.activeInHierarchy)
                    {
                        meshFilter = post.CornerObject.GetComponentInChildren<MeshFilter>();
                        mesh = meshFilter.mesh;
                        if (mesh != null)
                        {
                            var ai = new CombineInstance();
                            ai.mesh = mesh;
                            ai.transform = meshFilter.transform.localToWorldMatrix;
                            combine.Add(ai);
                        }
                        index++;
                    }

                    if (post.HorizontalObject != null)
                    {
                        meshFilter = post.HorizontalObject.GetComponentInChildren<MeshFilter>();
                        mesh = meshFilter.mesh;
                        if (mesh != null)
                        {
                            var ai = new CombineInstance();
                            ai.mesh = mesh;
                            ai.transform = meshFilter.transform.localToWorldMatrix;
                            combine.Add(ai);
                        }
                        index++;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                meshFilter = woodenSupportUnits[i].GetComponentInChildren<MeshFilter>();
                Mesh mesh = meshFilter.mesh;
                if (mesh != null)
                {
                    var ai = new CombineInstance();
                    ai.mesh = mesh;
                    ai.transform = meshFilter.transform.localToWorldMatrix;
                    combine.Add(ai);
                }
            }
        }

        // The existing filter and renderer are reused, so calling this again replaces the combined
        // mesh instead of stacking components.
        MeshFilter supportMeshFilter = gameObject.GetComponent<MeshFilter>();
        if (supportMeshFilter == null)
        {
            supportMeshFilter = gameObject.AddComponent<MeshFilter>();
        }
        
        if (brick.supportMesh == null)
        {
            brick.supportMesh = gameObject.AddComponent<MeshRenderer>();
        }
        
        meshRenderer = brick.supportMesh;

        // CombineMeshes with default arguments merges everything into a single submesh, which is
        // why one material is enough below.
        supportMeshFilter.mesh = new Mesh();
        supportMeshFilter.mesh.CombineMeshes(combine.ToArray());
        
        // The pieces were baked with world matrices, so this object is moved to the origin with no
        // rotation before parenting. Otherwise its own transform would be applied on top and would
        // offset the supports.
        gameObject.transform.position = Vector3.zero;
        gameObject.transform.rotation = Quaternion.identity;
        gameObject.transform.SetParent(splineComp.transform, worldPositionStays);

        // Reads brick.trackMesh, so MeshCombineTracks must already have run for this brick.
        brick.supportMesh.material = brick.trackMesh.material;
    }

    public void DisableMeshRenderer(MeshRenderer renderer)
    {
        renderer.enabled = false;
    }

    public void EnableMeshRenderer(MeshRenderer renderer)
    {
        renderer.enabled = true;
    }
}
