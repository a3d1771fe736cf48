using UnityEngine;

public static class CommonHelpers
{
	/// <summary>
	/// Angle from v1 to v2 around n, in degrees within (−180, 180], as SteeringNavAgent.SignedAngle
	/// gives it; positive means v2 lies to the right about +Y.
	/// </summary>
	public static float SignedAngle(Vector3 v1, Vector3 v2, Vector3 n)
	{
		return Mathf.Atan2 (Vector3.Dot (n, Vector3.Cross (v1, v2)), Vector3.Dot (v1, v2)) * Mathf.Rad2Deg;
	}
}
