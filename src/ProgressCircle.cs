/*
 * Draws a radial progress wedge over a square, sweeping clockwise from the top centre. Start
 * caches the world matrix and creates the meshes. SetProgress rebuilds the wedge as a triangle fan
 * whenever the value changes, optionally snapping to steps measured as true angles. The wedge is
 * either queued each frame for refCameraGUI when autoRender is set, or drawn immediately through
 * DoRender as back, wedge and fore in that order.
 */
using UnityEngine;

public class ProgressCircle : BaseProgress
{
    public Material progressMaterial;
	public Camera refCameraGUI;
    public bool drawBack = true;
    public Material backMaterial;
    public bool drawFore;
    public Material foreMaterial;

    private Mesh progressMesh;
    private Mesh backMesh;
    /// <summary>
    /// Cached world matrix shared by both draw paths; RecalculateTransform is virtual so a subclass
    /// can supply a different one.
    /// </summary>
    protected Matrix4x4 progressTransform = Matrix4x4.identity;
	
	public bool autoRender;
    public float snapProgressStep;
    /// <summary>
    /// Number of snap steps in one full turn.
    /// </summary>
    private float snapSegmentQ;
    private bool isUsed = true;

	// Use this for initialization
	public override void Start()
	{
        RecalculateTransform();

        progressMesh = new Mesh();
        backMesh = CreateSpriteMesh();
        if (snapProgressStep > 0f)
        {
            // The +0.1 keeps a reciprocal that lands just under a whole number from flooring one
            // too low; a step of 0.125 gives 8.
            snapSegmentQ = Mathf.Floor(1f/snapProgressStep + 0.1f);
        }

        base.Start();
    }

    void Update()
    {
        if (autoRender)
        {
            // Queued on this object's layer for refCameraGUI only; only the wedge is drawn on this
            // path.
            Graphics.DrawMesh(progressMesh, progressTransform, progressMaterial, gameObject.layer, refCameraGUI);
        }
    }

    protected virtual void RecalculateTransform()
    {
        progressTransform = this.transform.localToWorldMatrix;
    }

    /// <summary>
    /// DrawMeshNow draws at once with the pass set just before it, so each SetPass must come
    /// directly before its own mesh; the fore layer reuses the back mesh with another material.
    /// </summary>
    public override void DoRender()
    {
        if (isUsed)
        {
            //back
            if (drawBack && backMaterial != null)
            {
                backMaterial.SetPass(0);
                Graphics.DrawMeshNow(backMesh, progressTransform);
            }
            //progress
            if (progressMaterial != null && progressValue > 0f)
            {
                progressMaterial.SetPass(0);
                Graphics.DrawMeshNow(progressMesh, progressTransform);
            }
            //fore
            if (drawFore && foreMaterial != null)
            {
                foreMaterial.SetPass(0);
                Graphics.DrawMeshNow(backMesh, progressTransform);
            }
        }
    }

    public override void SetProgress(float progressVal)
    {
        // The mesh is rebuilt only on a change; UpdateMesh reads progressValue, so it runs after
        // the base call.
        if (progressValue != progressVal)
        {
            base.SetProgress(progressVal);

            UpdateMesh();
        }
    }

    void UpdateMesh()
    {
        Vector3[] vertices = null;
        Vector2[] uvList = null;
        int[] triangles = null;
        //calculate vector of vertices
        float fullSegment = Mathf.Clamp01(progressValue) * 4f;

        if (snapProgressStep > 0f)
        {
            // Snap mode works in angles: scRel is the snapped value in half turns (0..2). Each
            // branch finds where a ray at that angle meets the square, adding 0.5*tan of the angle
            // from the nearest edge midpoint to that edge's base. Example: step 0.125 and progress
            // 0.3 snap to 0.25, giving scRel 0.5 and fullSegment 1, the right edge's midpoint.
            var scRel = Mathf.Clamp01(snapProgressStep * Mathf.Floor(progressValue * snapSegmentQ + 0.5f)) * 2f;
            if (scRel < 0.25f)
            {
                fullSegment = 0.5f * Mathf.Tan(scRel * Mathf.PI);
            }
            else if (scRel < 0.75f)
            {
                fullSegment = 1f + 0.5f * Mathf.Tan((scRel - 0.5f) * Mathf.PI);
            }
            else if (scRel < 1.25f)
            {
                fullSegment = 2f + 0.5f * Mathf.Tan((scRel - 1f) * Mathf.PI);
            }
            else if (scRel < 1.75f)
            {
                fullSegment = 3f + 0.5f * Mathf.Tan((scRel - 1.5f) * Mathf.PI);
            }
            else
            {
                fullSegment = 4f + 0.5f * Mathf.Tan((scRel - 2f) * Mathf.PI);
            }
			fullSegment = Mathf.Clamp(fullSegment, 0f, 4f);
        }

        if (fullSegment > 0f && progressMesh != null)
        {
            // l counts the corners passed; the fan holds the centre, the top-centre start, l
            // corners and the end point, giving l+3 vertices and l+1 triangles. Example:
            // fullSegment 1.2 gives l = 1, with corner (0.5,0.5) and end point (0.5,-0.2).
            int l = Mathf.FloorToInt(fullSegment + 0.5f);
            vertices = new Vector3[l + 3];
            uvList = new Vector2[l + 3];
            triangles = new int[(l + 1) * 3];

            vertices[0] = Vector3.zero;
            // UVs are the vertex positions shifted by 0.5, so the square texture maps one to one.
            uvList[0] = Vector2.one * 0.5f;

            vertices[1] = 0.5f * Vector3.up;
            uvList[1] = new Vector2(0.5f, 1f);

            int idx = 2;
            if (l > 0)
            {
                vertices[idx] = new Vector3(0.5f, 0.5f, 0f);
                uvList[idx++] = new Vector2(1, 1);
                if (l > 1)
                {
                    vertices[idx] = new Vector3(0.5f, -0.5f, 0f);
                    uvList[idx++] = new Vector2(1, 0);
                    if (l > 2)
                    {
                        vertices[idx] = new Vector3(-0.5f, -0.5f, 0f);
                        uvList[idx++] = new Vector2(0, 0);
                        if (l > 3)
                        {
                            vertices[idx] = new Vector3(-0.5f, 0.5f, 0f);
                            uvList[idx++] = new Vector2(0, 1);

                            vertices[idx] = new Vector3(fullSegment - 4f, 0.5f, 0f);
                            uvList[idx] = new Vector2(fullSegment - 3.5f, 1);
                        }
                        else
                        {
                            vertices[idx] = new Vector3(-0.5f, fullSegment - 3f, 0f);
                            uvList[idx] = new Vector2(0, fullSegment - 2.5f);
                        }
                    }
                    else
                    {
                        vertices[idx] = new Vector3(2f - fullSegment, -0.5f, 0f);
                        uvList[idx] = new Vector2(2.5f - fullSegment, 0);
                    }
                }
                else
                {
                    vertices[idx] = new Vector3(0.5f, 1f - fullSegment, 0f);
                    uvList[idx] = new Vector2(1, 1.5f - fullSegment);
                }
            }
            else
            {
                vertices[idx] = new Vector3(fullSegment, 0.5f, 0f);
                uvList[idx] = new Vector2(0.5f + fullSegment, 1);
            }
        	
            idx = 0;
            // Each fan triangle (0, i+1, i+2) joins the centre to a consecutive pair of border
            // points.
            while (idx <= l)
            {
                int tIdx = idx * 3;
                triangles[tIdx++] = 0;
                triangles[tIdx++] = idx + 1;
                triangles[tIdx++] = idx + 2;
                idx += 1;
            }
        }

        if (vertices != null && uvList != null && triangles != null)
        {
            progressMesh.Clear();
            progressMesh.vertices = vertices;
            progressMesh.uv = uvList;
            progressMesh.triangles = triangles;
            progressMesh.RecalculateBounds();
        }
    }

}
