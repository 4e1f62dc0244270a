// Helpers the scene builders share: objects, components and blank placeholder art.
using UnityEngine;

public static class Build
{
	public static GameObject Obj(string name, Transform parent, float x, float y)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	public static GameObject Obj(string name, Transform parent)
	{
		return Obj(name, parent, 0, 0);
	}

	public static T Add<T>(string name, Transform parent, float x, float y) where T : Component
	{
		return Obj(name, parent, x, y).AddComponent<T>();
	}

	public static Material Mat(string name)
	{
		Material mat = new Material(Shader.Find("Unlit/Transparent"));
		mat.name = name;
		return mat;
	}

	public static Texture2D Tex()
	{
		return new Texture2D(4, 4);
	}

	public static AudioClip Sound(string name)
	{
		return new AudioClip(name, 1.0f);
	}

	/// <summary>
	/// An Animation holding one clip a name, all of the given length; the first is the default clip.
	/// </summary>
	public static Animation Anim(GameObject go, float length, params string[] clips)
	{
		Animation anim = go.AddComponent<Animation>();
		anim.playAutomatically = false;
		foreach (string name in clips)
		{
			AnimationClip clip = new AnimationClip(name, length);
			anim.AddClip(clip, name);
			if (anim.clip == null)
			{
				anim.clip = clip;
			}
		}
		return anim;
	}

	public static MeshRenderer Quad(GameObject go)
	{
		MeshRenderer rnd = go.AddComponent<MeshRenderer>();
		rnd.material = Mat(go.name);
		return rnd;
	}

	public static TextMesh Text(string name, Transform parent, float x, float y)
	{
		GameObject go = Obj(name, parent, x, y);
		Quad(go);
		return go.AddComponent<TextMesh>();
	}

	/// <summary>
	/// A template outside the scene, as a prefab asset is; Instantiate clones it into the scene.
	/// </summary>
	public static GameObject Prefab(string name)
	{
		return Engine.Prefab(new GameObject(name));
	}

	/// <summary>
	/// A trigger volume across the path at x: tall and deep, so the player enters it at any height.
	/// </summary>
	public static T Trigger<T>(string name, float x) where T : Component
	{
		GameObject go = Obj(name, null, x, 0);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(40, 4000, 2000);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A pickup with its idle and take clips, its take sound and a trigger sphere.
	/// </summary>
	public static T Bonus<T>(string name, float x, float y) where T : BonusItem
	{
		T item = Add<T>(name, null, x, y);
		Anim(Obj("Model", item.transform), 0.5f, "idle", "take");
		item.takeSound = Sound("take" + name);
		SphereCollider sphere = item.gameObject.AddComponent<SphereCollider>();
		sphere.radius = 30;
		sphere.isTrigger = true;
		return item;
	}
}
