/*
 * Coordinates the thief's components as a small state machine. Restart enters the waiting state,
 * in which the collide-to-police and collision behaviours run and the bar, pursuit, escaping and
 * arrow behaviours are off. The start-pursuit event swaps these on and stamps the start time. An
 * escape goes back through Restart, and a finished bar shows the arrest screen. Car collisions
 * that pass carLayerMask are passed on to the pursuit, collision and bar handlers and then to
 * onThiefPersuitCollisionEvent.
 */
using UnityEngine;

[RequireComponent (typeof (ThiefCollisionBehaviour))]
[RequireComponent (typeof (ThiefEscapingBehaviour))]
[RequireComponent (typeof (ThiefPersuitBehaviour))]
[RequireComponent (typeof (ThiefCollideToPoliceBehaviour))]
[RequireComponent (typeof (ThiefBar))]
[RequireComponent (typeof (ThiefDirectionArrowBehaviour))]
public class ThiefListener : MonoBehaviour 
{
	static ThiefListener instance;

	ThiefBar _bar;
	ThiefCollideToPoliceBehaviour _collideToPoliceBehaviour;
	ThiefPersuitBehaviour _persuitBehaviour;
	ThiefEscapingBehaviour _escapingBehaviour;
	ThiefCollisionBehaviour _thiefCollisionBehaviour;
	ThiefDirectionArrowBehaviour _directionArrowBehaviour;
	TireRotateSimulation _tireRotateSimulation;
	NavMeshAgent _navMeshAgent;

	public OnThiefPersuitCollision onThiefPersuitCollisionEvent;
	public LayerMask carLayerMask = 0;

	float _startPersuit;
	
	public static ThiefListener Instance()
	{
	    // The first call searches the scene and caches the result. If no instance exists, it logs
	    // an error and returns null.
	    if(instance == null)
		{
		    instance = GameObject.FindObjectOfType<ThiefListener>();
		    if(!instance)
				Debug.LogError("There needs to be one active MyClass script on a GameObject in your scene.");
	    }

	    return instance;
	}

	void Awake()
	{
		_collideToPoliceBehaviour = GetComponent<ThiefCollideToPoliceBehaviour> ();
		_bar = GetComponent<ThiefBar> ();
		_persuitBehaviour = GetComponent<ThiefPersuitBehaviour> ();
		_escapingBehaviour = GetComponent<ThiefEscapingBehaviour> ();
		_thiefCollisionBehaviour = GetComponent<ThiefCollisionBehaviour> ();
		_directionArrowBehaviour = GetComponent<ThiefDirectionArrowBehaviour> ();
		// NavMeshAgent and TireRotateSimulation are not covered by RequireComponent, so this
		// object must carry them itself.
		_navMeshAgent = GetComponent<NavMeshAgent> ();
		_tireRotateSimulation = GetComponent<TireRotateSimulation> ();
		
		_collideToPoliceBehaviour.onStartPersuitEvent += OnStartPersuitEvent;
		_escapingBehaviour.onEscaped += OnEscaped;
		_escapingBehaviour.onGoingToPoliceDirection += OnGoingToPoliceDirection;
		_bar.onBarFinished += OnBarFinished;
		_thiefCollisionBehaviour.onCollisionEnd += OnCollisionEnd;

	}

	void Start()
	{
		Restart ();
	}

	void Update()
	{
		// Keeps the wheel animation's top speed equal to the agent's current speed, which the
		// pursuit behaviour keeps changing.
		_tireRotateSimulation.maxSpeed = _navMeshAgent.speed;
	}

	void OnStartPersuitEvent()
	{
		Manager.Instance.gameLogic.car.GetComponent<Rigidbody> ().drag = 0.0f;
		Manager.Instance.ads.CancelCounterAds ();
		_collideToPoliceBehaviour.enabled = false;
		_bar.enabled = true;
		_persuitBehaviour.enabled = true;
		_escapingBehaviour.enabled = true;
		_directionArrowBehaviour.enabled = true;
		// GetPersuitElapsedTime measures from this stamp. Before the first pursuit the stamp is 0,
		// so that method returns Time.time.
		_startPersuit = Time.time;
	}
	
	void OnEscaped()
	{
		Restart ();
		Manager.Instance.ads.RestartCounter ();
	}

    void OnGoingToPoliceDirection(Vector3 direction)
    {
        // The direction is negated so the next tracking point lies away from the car rather than
        // toward it.
        _persuitBehaviour.trackingPointMaster.SetTrackingPointToDirection(-direction);
    }

	void OnBarFinished()
	{
		Manager.Instance.gameLogic.guiLogic.ShowThiefArrested ();
		Manager.Instance.ads.RestartCounter ();
	}

	public void Restart()
	{
		Manager.Instance.gameLogic.car.GetComponent<Rigidbody> ().drag = 0.0f;
		_collideToPoliceBehaviour.enabled = true;
		_thiefCollisionBehaviour.enabled = true;
		_bar.enabled = false;
		_persuitBehaviour.enabled = false;
		_escapingBehaviour.enabled = false;
		_directionArrowBehaviour.enabled = false;
		
		// After enabling collide-to-police, this starts its attempt and hands position and
		// rotation back to the agent, since obstacle avoidance and skidding may have turned them
		// off.
		_collideToPoliceBehaviour.BeginTryCollision ();
		_navMeshAgent.updatePosition = true;
		_navMeshAgent.updateRotation = true;
		// The agent is resumed only when it still has a path.
		if (_navMeshAgent.hasPath) {
			_navMeshAgent.Resume ();
		}
	}

	public float GetPersuitElapsedTime()
	{
		return Time.time - _startPersuit;
	}

	public bool Impact()
	{
		return _thiefCollisionBehaviour.impact;
	}

	public bool IsGrounded()
	{
	    return _thiefCollisionBehaviour.IsGrounded();
	}

	void OnCollisionEnter(Collision collision)
	{
		// Tests the bit for the collider's layer against the mask. For example, layer 8 matches
		// only if bit value 256 is set.
		if ((carLayerMask & (1 << collision.gameObject.layer)) != 0) {
			_persuitBehaviour.Collide (collision);
			_thiefCollisionBehaviour.Collide (collision);
			_bar.DecreaseSpeedVelocitySmash (collision);
			if(onThiefPersuitCollisionEvent != null)
			{
				onThiefPersuitCollisionEvent(collision);
			}
		}
	}

	void OnCollisionEnd()
    {
		_persuitBehaviour.ResetFlags ();
		// Forward is flattened so the new tracking point is chosen by heading on the ground plane,
		// whatever the body's pitch after the crash.
		Vector3 currentForward = transform.forward;
		currentForward.y = 0.0f;
		currentForward.Normalize ();
		_persuitBehaviour.trackingPointMaster.SetBestAngleTrakingPoint (currentForward);
	}
}
