/*
 * Adds two debug buttons that act on the skinned tank mesh: one logs each bone's bind-time
 * position, the other merges the cube's geometry into the tank mesh, binds it to one bone and
 * deletes the cube object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MeshDeformator: MonoBehaviour
{
    public MeshFilter cube;
    public SkinnedMeshRenderer tank;
    public Transform turret;

    public void Start()
    {
        
    }

    public void Update()
    {
       
    }

    public void OnGUI()
    {
        if (GUI.Button(new Rect(10, 70, 100, 50), "Find Poses"))
        {
            var tankMesh = tank.sharedMesh;

            var poses = tankMesh.bindposes.ToList();

            foreach (var pose in poses)
            {
                // Applying the inverse bind pose to the origin gives the bone's position in mesh
                // space at bind time.
                Debug.Log(pose.inverse.MultiplyPoint(Vector3.zero));
                
            }

        }

        if (cube && GUI.Button(new Rect(10, 10, 100, 50), "Deform"))
        {
            var tankMesh = tank.sharedMesh;

            var boneWeights = tankMesh.boneWeights.ToList();

            var verts = tankMesh.vertices.ToList();

            var uv = tankMesh.uv.ToList();
            var uv1 = tankMesh.uv1.ToList();
            var uv2 = tankMesh.uv2.ToList();

            var tris = tankMesh.triangles.ToList();

            var cubeMesh = cube.mesh;


            var boneWeightsP = cubeMesh.boneWeights.ToList();

            var vertsP = cubeMesh.vertices.ToList();

            var uvP = cubeMesh.uv.ToList();
            var uv1P = cubeMesh.uv1.ToList();
            var uv2P = cubeMesh.uv2.ToList();

            var trisP = cubeMesh.triangles.ToList();

            // Offsets cube indices by the tank's vertex count, read before cube vertices are
            // appended; with 100 tank vertices, cube index 0 becomes 100.
            tris.AddRange(trisP.Select(triangle => triangle + verts.Count));
            uv2.AddRange(uv2P);
            uv1.AddRange(uv1P);
            uv.AddRange(uvP);

            verts.AddRange(vertsP.Select(vert => vert + new Vector3(0, 5, 0)));
            // One full weight on bone 1 per cube vertex keeps bone weights matching the vertex
            // count.
            boneWeights.AddRange(vertsP.Select(vert => new BoneWeight
            {
                boneIndex0 = 1,
                weight0 = 1
            }));

            // Vertices go in before triangles so the larger indices refer to existing vertices.
            tankMesh.vertices = verts.ToArray();
            tankMesh.boneWeights = boneWeights.ToArray();
            tankMesh.triangles = tris.ToArray();


            tankMesh.uv = uv.ToArray();
            tankMesh.uv1 = uv1.ToArray();
            tankMesh.uv2 = uv2.ToArray();

            tank.sharedMesh = tankMesh;

            Destroy(cube.gameObject);
        }
    }
}
