/*
 * Owns the TrackingPoint children, keeps one as current and announces each new choice through
 * onChangeCurrentTrackingPointEvent, which ThiefPersuitBehaviour turns into the agent's
 * destination. A new choice is made on request, or when something enters the current point's
 * trigger. Points within 70° of a given direction, as seen from target, are preferred, and the
 * current and previous picks are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrackingPointMaster : MonoBehaviour 
{
	public delegate void OnChangeCurrentTrackingPoint(TrackingPoint trackingPoint);

	public GameObject target;
	public TrackingPoint current;

	public OnChangeCurrentTrackingPoint onChangeCurrentTrackingPointEvent;
	TrackingPoint[] _trackingPoints;

	void Awake()
	{
		_trackingPoints = GetComponentsInChildren<TrackingPoint> ();
	}

	void OnEnable()
	{
		// Clearing both on enable means the first selection excludes nothing.
		current = null;
		lastTrackingPoint = null;
	}

    public void SetRandomTrackingPoint()
    {
		// The random pick only becomes lastTrackingPoint. current is then element 0, whose
		// identity depends on any earlier sort of the array.
		current = _trackingPoints [UnityEngine.Random.Range (0, _trackingPoints.Length)];
		lastTrackingPoint = current;
		current = _trackingPoints [0];
		if (onChangeCurrentTrackingPointEvent != null) {
			onChangeCurrentTrackingPointEvent (current);
		}
    }

    public void SetTrackingPointToDirection(Vector3 direction)
    {
        SetBestAngleTrakingPoint(direction);
    }

	public void OnTrackingPointTriggerEnter (TrackingPoint trackingPoint, Collider other)
	{
		// The entering collider is not checked. Only an entry into the current point, or into any
		// point before one is chosen, triggers a new pick.
		if (current == null || trackingPoint == current) {
			SetBestAngleTrakingPoint (target.transform.forward);
		}
	}

	TrackingPoint lastTrackingPoint;

	public void SetBestAngleTrakingPoint (Vector3 direction)
	{
		TrackingPoint tempTrackingPoint;
		List<int> closestTrackingPointIndexes = new List<int> ();
		for (int i = 0; i < _trackingPoints.Length; i++) {
			tempTrackingPoint = _trackingPoints [i];
			if (tempTrackingPoint == current || tempTrackingPoint == lastTrackingPoint) {
				// The current and previous points get 360, so they are never candidates and sort
				// last in the fallback.
				tempTrackingPoint.toTargetAngle = 360;
			} else {
				tempTrackingPoint.toTargetAngle = Vector3.Angle (direction, tempTrackingPoint.GetRelativeTargetToIt (target.transform.position));
				// For example, a point 30° off the direction is a candidate, and one at 100° is
				// not.
				if (tempTrackingPoint.toTargetAngle < 70.0f) {
					closestTrackingPointIndexes.Add (i);
				}
			}
		}
		lastTrackingPoint = current;
		if (closestTrackingPointIndexes.Count == 1) {
			current = _trackingPoints [closestTrackingPointIndexes [0]];
		} else if (closestTrackingPointIndexes.Count > 1) {
			current = _trackingPoints [closestTrackingPointIndexes[UnityEngine.Random.Range (0, closestTrackingPointIndexes.Count)]];
		} else {
			// With no candidate, the array itself is re-sorted by angle and the smallest is taken.
			// This changes the order that later index-based code sees.
			Array.Sort (_trackingPoints, (tp1, tp2) => tp1.toTargetAngle.CompareTo (tp2.toTargetAngle));
			current = _trackingPoints [0];
		}
		if (onChangeCurrentTrackingPointEvent != null) {
			onChangeCurrentTrackingPointEvent (current);
		}
	}

	public Vector3 GetClosestTrackingPointPosition(Vector3 source)
	{
		Vector3 position = Vector3.zero;
		TrackingPoint tempTrackingPoint;
		int indexClosest = -1;
		float minDistance = float.MaxValue;
		for (int i = 0; i < _trackingPoints.Length; i++) 
		{
			tempTrackingPoint = _trackingPoints[i];
			position = tempTrackingPoint.transform.position - source;
			if (position.sqrMagnitude < minDistance)
			{
				indexClosest = i;
				minDistance = position.sqrMagnitude;
			}
		}
		if (indexClosest > -1) {
			position = _trackingPoints [indexClosest].transform.position;
			// Sets current without raising the change event. The point is snapped to the NavMesh
			// within 1 unit, falling back to the raw position; with no points at all, the result
			// is the zero vector.
			current = _trackingPoints [indexClosest];
			NavMeshHit hit;
			if (NavMesh.SamplePosition (position, out hit, 1.0f, NavMesh.AllAreas)) {
				return hit.position;
			}
		}
		return position;
	}
}
