/*
 * Builds a horizontal bar at runtime from quads laid over a background mesh, with optional marker
 * labels. Awake sizes the fill from the background's scaled bounds, creates the fill and label
 * quads as children, and applies startProgress. SetProgress swaps label materials as markers are
 * crossed, then narrows the fill quad by moving its right edge and texture coordinates.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    public MeshFilter backMesh;
    public Material progressMaterial;
    
    public float startProgress = 0;
    public float labelYOffset = 0f;
    
    public Material labelInactiveMaterial;
    public Material labelActiveMaterial;
    public float[] labelOffsets;
    
    private MeshFilter[] labels;

    public Vector2 progressOffset = Vector2.zero;
    public Vector2 labelSpriteSize = Vector2.zero;

    private MeshFilter progressMesh;
    private float curProgress = -1f;

    private Vector2 progressSize = Vector2.zero;

    // Use this for initialization
    void Awake()
    {
        Bounds bounds = backMesh.mesh.bounds;

        // This is a half size, matching CreateSprite's ±size vertices: the background's half
        // extents in world scale minus progressOffset, rounded. For example, an extent of 60 at
        // scale 2 with an offset of 10 gives 110.
        progressSize.x = Mathf.Round(bounds.extents.x * backMesh.transform.lossyScale.x - progressOffset.x);
        progressSize.y = Mathf.Round(bounds.extents.y * backMesh.transform.lossyScale.y - progressOffset.y);

        progressMesh = CreateSprite("progress", progressSize, progressMaterial, -Vector3.forward);
        
        if (labelOffsets != null)
        {
            if (labelOffsets.Length > 0)
            {
                labels = new MeshFilter[labelOffsets.Length];
            }

            Vector3 labelOffset = new Vector3(0f, labelYOffset, -2f);
            for (int i = 0; i < labelOffsets.Length; ++i)
            {
                // Maps a 0..1 offset onto -size..+size across the bar: with progressSize.x at 100,
                // an offset of 0.25 lands at -50.
                labelOffset.x = labelOffsets[i] * 2f * progressSize.x - progressSize.x;
                labels[i] = CreateSprite("l" + (i+1), labelSpriteSize, labelInactiveMaterial, labelOffset);
            }
        }

        // curProgress is still -1 here, so this first call activates every label whose offset is
        // at or below startProgress.
        SetProgress(startProgress);
    }

    public float GetProgress()
    {
        return curProgress;
    }

    public void SetProgress(float newProgress)
    {
        if (labelOffsets != null)
        {
            for (int i = 0; i < labelOffsets.Length; ++i)
            {
                // Materials change only when a marker is crossed between the old and new values:
                // going from 0.4 to 0.6 activates a label at 0.5 and leaves one at 0.2 untouched.
                if (newProgress >= labelOffsets[i])
                {
                    if (curProgress < labelOffsets[i])
                    {
                        labels[i].renderer.sharedMaterial = labelActiveMaterial;
                    }
                }
                else
                {
                    if (curProgress >= labelOffsets[i])
                    {
                        labels[i].renderer.sharedMaterial = labelInactiveMaterial;
                    }
                }
            }
        }

        curProgress = newProgress;
        UpdateProgress();
    }

    MeshFilter CreateSprite(string spriteName, Vector2 size, Material mat, Vector3 offset)
    {
        var newGO = new GameObject(spriteName);
        newGO.layer = gameObject.layer;
        newGO.transform.position = transform.position + offset;
        newGO.transform.parent = transform;
        var meshFilter = newGO.AddComponent<MeshFilter>();

        Mesh mesh = new Mesh();
        mesh.Clear();
        Vector3[] vertices = new Vector3[4];
        // Vertex order is bottom-left, top-left, bottom-right, top-right; UpdateProgress relies on
        // 2 and 3 being the right edge.
        vertices[0] = new Vector3(-size.x, -size.y, 0f);
        vertices[1] = new Vector3(-size.x, size.y, 0f);
        vertices[2] = new Vector3(size.x, -size.y, 0f);
        vertices[3] = new Vector3(size.x, size.y, 0f);
        mesh.vertices = vertices;

        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(0f, 0f);
        uv[1] = new Vector2(0f, 1f);
        uv[2] = new Vector2(1f, 0f);
        uv[3] = new Vector2(1f, 1f);
        mesh.uv = uv;

        int[] triangles = new int[6];
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 1;
        triangles[4] = 3;
        triangles[5] = 2;
        mesh.triangles = triangles;

        meshFilter.sharedMesh = mesh;
        var meshRenderer = newGO.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = mat;
        meshRenderer.castShadows = false;
        meshRenderer.receiveShadows = false;

        return meshFilter;
    }

    void UpdateProgress()
    {
        Vector3[] vertices = progressMesh.mesh.vertices;
        // The right edge moves from -size at 0 to +size at 1, floored: a size of 100 and progress
        // 0.3 give -40. The uv x shrinks along with it, so the texture is cropped rather than
        // squeezed.
        float X = Mathf.Floor(-progressSize.x + 2f * curProgress * progressSize.x);
        vertices[2].x = X;
        vertices[3].x = X;
        progressMesh.mesh.vertices = vertices;
        Vector2[] uv = progressMesh.mesh.uv;
        uv[2].x = curProgress;
        uv[3].x = curProgress;
        progressMesh.mesh.uv = uv;
    }
}
