using UnityEngine;

/// <summary>
/// Small helpers that change one part of a transform, an alpha, or a picture.
/// </summary>
public static class GUtils
{
	public static void SetTransformX(Transform t, float x)
	{
		Vector3 pos = t.position;
		pos.x = x;
		t.position = pos;
	}

	public static void SetTransformY(Transform t, float y)
	{
		Vector3 pos = t.position;
		pos.y = y;
		t.position = pos;
	}

	public static void SetTransform2D(Transform t, float x, float y)
	{
		Vector3 pos = t.position;
		pos.x = x;
		pos.y = y;
		t.position = pos;
	}

	public static void SetLocalScaleX(Transform t, float x)
	{
		Vector3 scale = t.localScale;
		scale.x = x;
		t.localScale = scale;
	}

	public static void SetLocalScale2D(Transform t, float x, float y)
	{
		Vector3 scale = t.localScale;
		scale.x = x;
		scale.y = y;
		t.localScale = scale;
	}

	public static void SetRendererAlpha(Renderer r, float alpha)
	{
		SetMaterialAlpha(r.material, alpha);
	}

	public static void SetMaterialAlpha(Material mat, float alpha)
	{
		Color c = mat.color;
		c.a = alpha;
		mat.color = c;
	}

	/// <summary>
	/// The texture is made on the first call and reused after, so each new picture only reloads
	/// its bytes.
	/// </summary>
	public static void LoadPictImage(Renderer r, TextAsset pict, ref Texture2D tex)
	{
		if (tex == null)
		{
			tex = new Texture2D(4, 4, TextureFormat.RGB24, false);
		}
		tex.LoadImage(pict.bytes);
		r.material.mainTexture = tex;
	}
}
