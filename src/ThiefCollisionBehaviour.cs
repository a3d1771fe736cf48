using UnityEngine;

/// <summary>
/// A hit pauses the thief's agent for impactTime, so the crash decides the motion; then the agent
/// steers again and onCollisionEnd is raised.
/// </summary>
[RequireComponent (typeof (NavMeshAgent))]
public class ThiefCollisionBehaviour : MonoBehaviour 
{
	public delegate void OnCollisionEnd();

	public OnCollisionEnd onCollisionEnd;
	public float impactTime = 1.0f;
	public float groundRayDistance = 1.0f;
	public LayerMask groundMask = -1;
	[HideInInspector]
	public bool impact;

	NavMeshAgent _navMeshAgent;
	float _impactEndTime;

	void Awake()
	{
		_navMeshAgent = GetComponent<NavMeshAgent> ();
	}

	void Update()
	{
		if (impact && Time.time > _impactEndTime) {
			impact = false;
			_navMeshAgent.Resume ();
			if (onCollisionEnd != null) {
				onCollisionEnd ();
			}
		}
	}

	public void Collide(Collision collision)
	{
		impact = true;
		_impactEndTime = Time.time + impactTime;
		_navMeshAgent.Stop ();
	}

	/// <summary>
	/// Casts down from the collider's centre; groundRayDistance must reach past the car's half
	/// height.
	/// </summary>
	public bool IsGrounded()
	{
		return Physics.Raycast (collider.bounds.center, -transform.up, groundRayDistance, groundMask);
	}
}
