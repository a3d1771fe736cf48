/*
 * Marks one destination for a parent TrackingPointMaster as a trigger sphere and forwards every
 * trigger entry to that master. toTargetAngle is scratch space the master writes while choosing
 * points.
 */
using UnityEngine;

[RequireComponent (typeof (SphereCollider))]
public class TrackingPoint : MonoBehaviour 
{
	TrackingPointMaster _trackingPointMaster;
	SphereCollider _sphereCollider;
	[HideInInspector]
	public float toTargetAngle;

	void Awake()
	{
		_trackingPointMaster = GetComponentInParent<TrackingPointMaster> ();
		_sphereCollider = GetComponent<SphereCollider> ();
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireSphere (transform.position, 1);
	}

	void OnTriggerEnter(Collider other)
	{
		_trackingPointMaster.OnTrackingPointTriggerEnter (this, other);
	}

	public float GetRadius()
	{
		// The radius is scaled by the x axis only.
		return _sphereCollider.radius * transform.localScale.x;
	}

	public Vector3 GetRelativeTargetToIt(Vector3 targetPosition)
	{
		// Returns the vector from the target to this point, flattened onto the ground plane.
		Vector3 directionVector = transform.position - targetPosition;
		directionVector.y = 0.0f;
		return directionVector;
	}
}
