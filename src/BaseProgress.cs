/*
 * Keeps a progress value and builds a unit quad mesh for subclasses that draw sprites.
 */
using UnityEngine;

public class BaseProgress : InnerRenderingObject {
    public float progressValue = 1.0f;

    public virtual void Start() {
        // The value is parked at -1 and then sent back through the virtual SetProgress, so an
        // override that skips unchanged values still applies the starting value.
        float saveVal = progressValue;
        progressValue = -1;
        SetProgress(saveVal);
    }

    public virtual void SetProgress(float progressVal) {
        progressValue = progressVal;
    }

    /// <summary>
    /// The quad is one unit wide and centred on the origin in the XY plane. Its UVs span 0..1 on
    /// the matching corners, and it has two triangles, 0-1-2 and 1-3-2.
    /// </summary>
    protected Mesh CreateSpriteMesh() {
		Mesh mesh = new Mesh();
		mesh.Clear();
		Vector3[] vertices = new Vector3[4];
        vertices[0] = new Vector3(-0.5f, -0.5f, 0);
        vertices[1] = new Vector3(-0.5f, 0.5f, 0);
        vertices[2] = new Vector3(0.5f, -0.5f, 0);
        vertices[3] = new Vector3(0.5f, 0.5f, 0);
		mesh.vertices = vertices;
		Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 0);
        uv[3] = new Vector2(1, 1);
		mesh.uv = uv;
		int[] tri = new int[6];
        tri[0] = 0;
        tri[1] = 1;
        tri[2] = 2;
        tri[3] = 1;
        tri[4] = 3;
        tri[5] = 2;
		mesh.triangles = tri;
        return mesh;
    }
}
