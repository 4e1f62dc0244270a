// Stand-in for UnityEngine.Plane.
namespace UnityEngine
{
	/// <summary>
	/// Unity's constructors and Raycast are absent here.
	/// </summary>
	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public float GetDistanceToPoint(Vector3 inPt) { return Vector3.Dot(normal, inPt) + distance; }
	}
}
