/*
 * Switches each terrain chunk between three detail meshes by the camera's horizontal distance,
 * keeping at most one renderer on per chunk. An editor menu action builds the chunk array from the
 * object hierarchy. Start turns every renderer off with state 0, and each frame a chunk whose
 * distance band changed has its old level's renderer disabled and the new one enabled.
 */
using System;
using UnityEngine;

public class SimpleTerrain : MonoBehaviour
{
    [Serializable]
    public class Chunk
    {
        public MeshRenderer[] renderers;
        public Vector2 position;
        public MeshCollider collider;
        /// <summary>
        /// 0 means no level is shown; 1 to 3 select renderers[0] to renderers[2].
        /// </summary>
        public byte state;

        public Chunk(MeshRenderer[] renderers, Vector2 position, MeshCollider collider)
        {
            this.renderers = renderers;
            this.position = position;
            this.collider = collider;
        }
    }

    public Chunk[] chunks;

    public float lod1Distance;
    public float lod2Distance;

    [ContextMenu("Get Chunks")]
    protected void GetChunks()
    {
        // Expects 36 tiles under the first child, with matching low-detail meshes under the second
        // and third children.
        chunks = new Chunk[36];

        for (int i = 0; i < 36; i++)
        {
            MeshRenderer lod0 = (MeshRenderer) transform.GetChild(0).GetChild(i).renderer;
            // Always child 0 here and below: reparenting a mesh into the tile removes it from its
            // old parent, so the next mesh moves into index 0 for the following pass.
            MeshRenderer lod1 = (MeshRenderer) transform.GetChild(1).GetChild(0).renderer;
            MeshRenderer lod2 = (MeshRenderer) transform.GetChild(2).GetChild(0).renderer;

            lod1.transform.parent = lod0.transform;
            lod2.transform.parent = lod0.transform;

            Transform t = transform.GetChild(0).GetChild(i);

            LODGroup g = t.gameObject.AddComponent<LODGroup>();

            g.SetLODS(new[]
                      {
                          new LOD(0.8f, new MeshRenderer[1] { lod0 }),
                          new LOD(0.5f, new MeshRenderer[1] { lod1 }),
                          new LOD(0.02f, new MeshRenderer[1] { lod2 }),
                      });

            // The centre of the bounds on x and z, matching the 2D camera position that Update
            // compares against.
            chunks[i] = new Chunk(new[] { lod0, lod1, lod2 }, new Vector2(lod0.bounds.center.x, lod0.bounds.center.z), t.collider as MeshCollider);
        } 
    }

    protected void Start()
    {
        Reset();
    }

    protected void Update()
    {
        foreach (Chunk chunk in chunks)
        {
            // With lod1Distance 100 and lod2Distance 300, a chunk at 150 goes to state 2: the
            // renderer of its current level is turned off and renderers[1] is turned on. A chunk
            // already at its band's state is left alone.
            float distance = Vector2.Distance(TOD_Camera.cameraPos2D, chunk.position);
            if (distance < lod1Distance && chunk.state != 1)
            {
                Disable(chunk, chunk.state);
                Enable(chunk, 1);
            }
            else if (distance >= lod1Distance && distance < lod2Distance && chunk.state != 2)
            {
                Disable(chunk, chunk.state);
                Enable(chunk, 2);
            }
            else if (distance >= lod2Distance && chunk.state != 3)
            {
                Disable(chunk, chunk.state);
                Enable(chunk, 3);
            }
        }
    }

    /// <summary>
    /// State 0 enables nothing; the state is stored either way so that Update stops switching this
    /// chunk.
    /// </summary>
    private void Enable(Chunk chunk, byte state)
    {
        if (state != 0)
            chunk.renderers[state - 1].enabled = true;

        chunk.state = state;
    }

    /// <summary>
    /// Leaves chunk.state unchanged; every caller follows it with Enable, which sets the state.
    /// </summary>
    private void Disable(Chunk chunk, byte state)
    {
        if (state != 0)
            chunk.renderers[state - 1].enabled = false;
    }

    /// <summary>
    /// Run from Start, so no mesh is visible until Update's first pass picks a level for each
    /// chunk.
    /// </summary>
    private void Reset()
    {
        foreach (Chunk chunk in chunks)
        {
            chunk.state = 0;
            foreach (MeshRenderer renderer in chunk.renderers)
            {
                renderer.enabled = false;
            }
        }
    }
}
