/*
 * Steers the NavMeshAgent thief during a pursuit toward tracking points; each change event from
 * trackingPointMaster becomes the agent's destination. In each Update, unless the listener reports
 * an impact, it reads the path and rescans for curves when the steering target moves. Near the car
 * it brakes into curves, accelerates back toward top speed and handles turn-arounds; far away it
 * just cruises slower. Obstacle avoidance runs last and can take the transform from the agent to
 * reverse. Awake caches the agent's starting speed, acceleration and angular speed, and ResetFlags
 * restores them.
 */
using UnityEngine;

[RequireComponent (typeof (NavMeshAgent))]
public class ThiefPersuitBehaviour : MonoBehaviour 
{
	public TrackingPointMaster trackingPointMaster;	
	public float afterBrakingAcceleration = 2.0f;

	public float brakingCurveDistance = 30.0f;
	public float brakingCurveTime = 1.5f;
	public float curveMinSpeed = 20.0f;

	public bool enableTurnAround = true;

	public float turnAroundAngle = 95.0f;
	public float turnAroundMinSpeed = 7.0f;
	public float turnAroundSpeedRate = 0.0025f;
	public float turnAroundBrakingDistance = 10.0f;
	public float turnAroundAcceleration = 5.0f;
	public float turnAroundAngularSpeed = 120.0f;
	public float turnAroundThreshold = 0.25f;

	public float curveSkiddingRestoringTimeout = 0.5f;
	public float curveSkiddingTimeout = 0.5f;
	public bool enabelSkidding;
	public float curveSkiddingDistance = 3.0f;
	public float curveSkiddingAngularSpeed = 270.0f;
	public float curveSkiddingSpeedMultiplier = 0.001f;
	public float curveSkiddingAngleMultiplier = 4.0f;

	public float disablingBehavioursRange = 300.0f;
	public float disablingBehavioursSpeedRate = 0.75f;

	public float maxAngularVelocity = 10.0f;

	public LayerMask avoidanceMask;

	public float avoidanceRayYOffset = 0.5f;
	public float avoidanceRayMinLength = 3.3f;
	public float reverseSpeed = 5.0f;
	public float reverseAngleRotation = 70.0f;
	public float reverseAngleThreshold = 60.0f;
	public float reverseDistanceThreshold = 20.0f;

	public Camera debugCamera;

	Rigidbody _rigidbody;
	NavMeshAgent _navMeshAgent;
	/// <summary>
	/// Starts far off so the first real steering target counts as changed; OnEnable replaces it
	/// with the current position.
	/// </summary>
	Vector3 _lastSteeringTarget = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	float _maxSpeed;
	Vector3 _velocity;
	Vector3 _relativeToSteeringTarget;
	bool _isCurve = false;
	float _curveAngle;
	Vector3 _curveStart;
	Vector3 _curveEnd;
	Vector3 _relativeToCurve;
	float _curveRadiusThreshold = 10.0f;
	float _distaceToStartCurve;
	float _maxAcceleration;
	float _maxAngularSpeed;
	float _angleToSteeringTarget;
	bool _isTurnAroundAngle = false;
	float _curveSkiddingSignedAngle;
	float _curveTimer;
	float _curveSkiddingRestoringTimer;
	Vector3 _curveOffset;
	bool _doCurveSkidding;
	float _curveTimeout;
	bool _wasTurning;

	bool _avoidanceBrakingAndReversing;
	float _avoidanceRayLength;
	RaycastHit _avoidanceRaycasthit;

	void Awake()
	{
		_rigidbody = GetComponent<Rigidbody> ();
		_rigidbody.maxAngularVelocity = maxAngularVelocity;
		_navMeshAgent = GetComponent<NavMeshAgent> ();
		// The agent's values at Awake become the baselines that turn-around, skidding and
		// ResetFlags return to.
		_maxSpeed = _navMeshAgent.speed;
		_maxAcceleration = _navMeshAgent.acceleration;
		_maxAngularSpeed = _navMeshAgent.angularSpeed;
		trackingPointMaster.onChangeCurrentTrackingPointEvent += OnChangeCurrentTrackingPoint;
		// The master stays inactive until pursuit starts; OnEnable and OnDisable mirror this
		// component's state onto it.
		trackingPointMaster.gameObject.SetActive (false);
	}

	void OnEnable()
	{
		trackingPointMaster.gameObject.SetActive (true);
		// Picking a point raises the change event, so the agent gets a destination at once.
		trackingPointMaster.SetRandomTrackingPoint ();
		_lastSteeringTarget = transform.position;
		ResetFlags ();
	}

	void OnDisable()
	{
		trackingPointMaster.gameObject.SetActive (false);
	}

	void Update()
	{
		if (ThiefListener.Instance ().Impact ()) {
			return;
		}
		UpdateParameters ();
		if (_navMeshAgent.hasPath) {
			// This is a squared comparison. With the default 300, the behaviours run while
			// sqrMagnitude is below 90000.
			if ((Manager.Instance.gameLogic.car.transform.position - transform.position).sqrMagnitude < disablingBehavioursRange * disablingBehavioursRange)
            {
				CommonBehaviour ();
				TurnAroundBehaviour();
            }
            else
            {
				// Out of range, the thief cruises at 75% of top speed with the default rate.
				_navMeshAgent.speed = _maxSpeed * disablingBehavioursSpeedRate;
            }
		}
		// Avoidance runs even without a path, so a stuck thief can still back away.
		WallAndObstaclesAvoidanceCollisionBehaviour ();
	}

	void OnChangeCurrentTrackingPoint(TrackingPoint trackingPoint)
    {
		_navMeshAgent.SetDestination (trackingPoint.transform.position);
	}

	void UpdateParameters()
	{
		_velocity = _navMeshAgent.velocity;
		// Only a fully computed, complete and fresh path is read; otherwise the previous frame's
		// angle and curve data stay in use.
		if (_navMeshAgent.hasPath && !_navMeshAgent.pathPending && _navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete && !_navMeshAgent.isPathStale)
		{
			// corners[0] is the path's start at the agent, so this is the flattened heading to the
			// next corner.
			_relativeToSteeringTarget = _navMeshAgent.steeringTarget - _navMeshAgent.path.corners [0];
			_relativeToSteeringTarget.y = 0.0f;
			_angleToSteeringTarget = Vector3.Angle (transform.forward, _relativeToSteeringTarget);
			// CheckCurve rescans the path only when the steering target moves, not every frame.
			if (_lastSteeringTarget != _navMeshAgent.steeringTarget) {
				if ((_lastSteeringTarget - _navMeshAgent.steeringTarget).sqrMagnitude > 0.0f) {
					_lastSteeringTarget = _navMeshAgent.steeringTarget;
					CheckCurve ();
				}
			}
			UpdateCurveParameters ();
		}
	}

	void WallAndObstaclesAvoidanceCollisionBehaviour()
	{
		_avoidanceRayLength = avoidanceRayMinLength;
		Vector3 avoidanceRayOrigin = transform.position + new Vector3 (0.0f, avoidanceRayYOffset, 0.0f);
		Ray avoidanceRayForward = new Ray (avoidanceRayOrigin, transform.forward);
		Ray avoidanceRayForwardLeft = new Ray (avoidanceRayOrigin, Quaternion.Euler (0.0f, -45.0f, 0.0f) * transform.forward);
		Ray avoidanceRayForwardRight = new Ray (avoidanceRayOrigin, Quaternion.Euler (0.0f, 45.0f, 0.0f) * transform.forward);
		Ray avoidanceRayBackward = new Ray (avoidanceRayOrigin, -transform.forward);
		
		
		// While airborne, the whole behaviour is skipped, including any reversing already in
		// progress.
		if (!ThiefListener.Instance ().IsGrounded()) {
			return;
		}
		
		if (!_avoidanceBrakingAndReversing) {
			// Casts a forward sphere of radius 1.5 plus thin rays 45° to each side, all
			// avoidanceRayMinLength long. Any hit stores its point and starts reversing.
			if (Physics.SphereCast (avoidanceRayForward, 1.5f, out _avoidanceRaycasthit, _avoidanceRayLength, avoidanceMask) ||
				Physics.Raycast (avoidanceRayForwardLeft, out _avoidanceRaycasthit, _avoidanceRayLength, avoidanceMask) ||
				Physics.Raycast (avoidanceRayForwardRight, out _avoidanceRaycasthit, _avoidanceRayLength, avoidanceMask)) {
				ResetFlags ();
				_avoidanceBrakingAndReversing = true;
			}
		}
		
		if (_avoidanceBrakingAndReversing) {
			// While reversing, the agent stands still and stops writing the transform, so the code
			// moves and turns the body directly.
			_navMeshAgent.speed = 0.0f;
			_navMeshAgent.updatePosition = false;
			_navMeshAgent.updateRotation = false;
			
			Vector3 directionVector = _avoidanceRaycasthit.point - transform.position;
			directionVector.y = 0.0f;
			
			// Turning by -rotateSign yaws the body against the side the hit point lies on. For
			// example, 70°/s at 0.02 s per frame turns 1.4° per frame.
			float rotateSign = Mathf.Sign (CommonHelpers.SignedAngle(transform.forward, _avoidanceRaycasthit.point - transform.position, Vector3.up));
			
			Vector3 translateVector = transform.forward;
			translateVector.y = 0.0f;
			translateVector.Normalize ();
			translateVector *= reverseSpeed;
			
			// Backs up at reverseSpeed units per second along the flattened forward.
			transform.position -= translateVector * Time.deltaTime;
			
			Vector3 rotateVector = transform.forward;
			rotateVector.y = 0.0f;
			rotateVector = Quaternion.Euler (0, -rotateSign * reverseAngleRotation * Time.deltaTime, 0.0f) * rotateVector;
			rotateVector.y = 0.0f;
			rotateVector.Normalize ();
			transform.forward = rotateVector;
			// The hit point is not recast while reversing, so these checks measure from where the
			// obstacle was first seen. Reversing ends when something is behind within ray length,
			// when the heading has turned more than reverseAngleThreshold from the hit point, or
			// when the hit point is beyond reverseDistanceThreshold (400 squared by default).
			if (Physics.Raycast (avoidanceRayBackward, _avoidanceRayLength, avoidanceMask) ||
				Vector3.Angle (transform.forward, directionVector) > reverseAngleThreshold ||
				(_avoidanceRaycasthit.point - transform.position).sqrMagnitude > reverseDistanceThreshold * reverseDistanceThreshold) {
				_navMeshAgent.updatePosition = true;
				_navMeshAgent.updateRotation = true;
				_navMeshAgent.speed = 0.0f;
				_avoidanceBrakingAndReversing = false;
				// Hands control back to the agent and picks a tracking point along the new
				// heading, so the agent drives away from the obstacle.
				trackingPointMaster.SetTrackingPointToDirection (transform.forward);
			}
		}
	}

	void TurnAroundBehaviour()
	{
		if (!enableTurnAround) {
			return;
		}

		// The turn-around state latches once the next corner lies more than turnAroundAngle off
		// the heading. It stays set until the angle drops below the threshold or ResetFlags runs.
		if (_angleToSteeringTarget > turnAroundAngle && !_isTurnAroundAngle) {
			_isTurnAroundAngle = true;
		}

		if (_isTurnAroundAngle) {
			if (_velocity.sqrMagnitude > turnAroundMinSpeed * turnAroundMinSpeed) {
				// The braking speed shrinks as the angle grows: 10/(120*0.0025) = 33.3 and
				// 10/(180*0.0025) = 22.2, clamped between turnAroundMinSpeed and top speed.
				_navMeshAgent.speed = Mathf.Clamp (turnAroundBrakingDistance / (_angleToSteeringTarget * turnAroundSpeedRate), turnAroundMinSpeed, _maxSpeed);
			} else {
				_navMeshAgent.speed = turnAroundMinSpeed;
				_navMeshAgent.acceleration = turnAroundAcceleration;
				_navMeshAgent.angularSpeed = turnAroundAngularSpeed;
			}
			// Pushes the body forward at turnAroundMinSpeed per second, on top of the agent's own
			// motion.
			Vector3 translateVector = transform.forward * turnAroundMinSpeed * Time.deltaTime;
			_navMeshAgent.Move (translateVector);
			// The turn-around ends when the angle falls below a quarter of turnAroundAngle (23.75°
			// by default). The baselines return, and the destination is reissued to the current
			// point so the path is rebuilt.
			if (_angleToSteeringTarget < turnAroundAngle * turnAroundThreshold) {

				_navMeshAgent.acceleration = _maxAcceleration;
				_navMeshAgent.angularSpeed = _maxAngularSpeed;
				_navMeshAgent.speed = turnAroundMinSpeed;
				_isTurnAroundAngle = false;
				OnChangeCurrentTrackingPoint (trackingPointMaster.current);
			}
		}
	}

	void CommonBehaviour()
    {
        float factor;
        if(_isCurve && _distaceToStartCurve < brakingCurveDistance)
		{
			// The step is (distance/brakingCurveTime)*dt, so braking eases off near the curve. For
			// example, 15 units away with 1.5 s at 0.02 s per frame gives 0.2 speed per frame.
			factor = _distaceToStartCurve / (brakingCurveTime) * Time.deltaTime;
			_navMeshAgent.speed = Mathf.MoveTowards (_navMeshAgent.speed, curveMinSpeed, factor);
			CurveSkidding (true);

        }
		else
        {
			if(!_isTurnAroundAngle)
			{
				// Acceleration is tiered: full rate below 25, half below 30 and a quarter at 30 or
				// more. With a rate of 2 at 0.02 s per frame, that is 0.04, 0.02 and 0.01 per
				// frame.
				if(_navMeshAgent.speed < 25.0f)
				{
					factor = afterBrakingAcceleration * Time.deltaTime;
				}
				else
				if(_navMeshAgent.speed < 30.0f)
				{
					factor = afterBrakingAcceleration * 0.5f * Time.deltaTime;
				}
				else
				if(_navMeshAgent.speed >= 30.0f)
				{
					factor = afterBrakingAcceleration * 0.25f * Time.deltaTime;
				}
				else
				{
					factor = afterBrakingAcceleration * Time.deltaTime;
				}
				_navMeshAgent.speed = Mathf.MoveTowards (_navMeshAgent.speed, _maxSpeed, factor);
				CurveSkidding(false);
			}
			else
			{
				// During a turn-around, speed is left to TurnAroundBehaviour, and only the skid
				// wind-down runs.
				CurveSkidding(false);
			}
        }
    }

	/// <summary>
	/// isCaller is true only from the braking branch, which can start a skid and keeps extending
	/// it. Calls from other branches let the skid time out and then restore the agent.
	/// </summary>
	void CurveSkidding(bool isCaller)
	{
		if (!enabelSkidding) {
			return;
		}
		if (isCaller) {
			// A skid starts only at 75% of curveMinSpeed or more; the squared threshold is 225 for
			// the default 20.
			if (_navMeshAgent.velocity.sqrMagnitude >= curveMinSpeed * 0.75f * curveMinSpeed * 0.75f) {
				_doCurveSkidding = true;
				_navMeshAgent.angularSpeed = curveSkiddingAngularSpeed;
			}
		}
		if (_doCurveSkidding) {
			_navMeshAgent.updateRotation = false;
			if (isCaller) {
				// Each braking frame pushes the deadline curveSkiddingTimeout ahead and resamples
				// which side the curve end lies on.
				_curveTimer = Time.time + curveSkiddingTimeout;
				_curveSkiddingSignedAngle = Mathf.Sign (CommonHelpers.SignedAngle (transform.forward, _curveEnd - transform.position, Vector3.up));
			} else {
				if (Time.time > _curveTimer) {
					// After braking ends, the skid continues until _curveTimer. A second
					// curveSkiddingRestoringTimeout window then passes with rotation handed back,
					// before all skid state is cleared.
					if (_curveSkiddingRestoringTimer == 0.0f) {
						_curveSkiddingRestoringTimer = Time.time + curveSkiddingRestoringTimeout;
					}
					if (Time.time > _curveSkiddingRestoringTimer) {
						_curveSkiddingRestoringTimer = 0.0f;
						_curveTimer = 0.0f;
						_curveOffset = Vector3.zero;
						_navMeshAgent.angularSpeed = _maxAngularSpeed;
						_navMeshAgent.updateRotation = true;
						_doCurveSkidding = false;
					}
					_navMeshAgent.updateRotation = true;
					return;

				}
			}

			float signDirection = Mathf.Sign (_curveSkiddingSignedAngle);
			// The lateral drift runs opposite the curve's side and scales with speed: 20 × 0.001 =
			// 0.02 per second before the 1 to 1.25 random jitter.
			float curveOffset = -signDirection * _navMeshAgent.speed * curveSkiddingSpeedMultiplier;
            curveOffset = UnityEngine.Random.Range(1, 1.25f) * curveOffset;
			Vector3 offsetVector = transform.right;
			offsetVector.y = 0.0f;
			offsetVector.Normalize ();
			// The offset accumulates and the whole sum goes to Move each frame, so the slide
			// speeds up the longer the skid lasts.
			_curveOffset += offsetVector * curveOffset * Time.deltaTime;
			float curveAngle = _curveSkiddingSignedAngle * curveSkiddingAngleMultiplier;
            curveAngle = UnityEngine.Random.Range(1, 1.25f) * curveAngle;

            Vector3 forwardVector = transform.forward;
			forwardVector.y = 0.0f;
			forwardVector.Normalize ();
			// The target is 90° to the right. A negative sign gives a negative step, which makes
			// RotateTowards turn away from the target, to the left, at 4 to 5 radians per second
			// with the default multiplier.
			transform.forward = Vector3.RotateTowards (forwardVector, Quaternion.Euler (0.0f, 90.0f, 0.0f) * forwardVector, curveAngle * Time.deltaTime, 100.0f * Time.deltaTime);
            _navMeshAgent.Move(_curveOffset);
		} 
		else 
		{
			_navMeshAgent.updateRotation = true;
		}
	}

	void UpdateCurveParameters()
    {
        if (_isCurve)
        {
            _relativeToCurve = _curveStart - transform.position;
			// This is a straight-line distance, so it grows again once the thief passes the curve
			// start.
			_distaceToStartCurve = _relativeToCurve.magnitude;
        }
	}



	/// <summary>
	/// Scans segments starting from corners[1]→[2]. Segments shorter than _curveRadiusThreshold
	/// form a curve that starts at corners[2], and the first long segment after them ends it at
	/// corners[i-1]. A long first segment, all-short segments or fewer than three corners yield no
	/// curve. For example, lengths 4, 6 and 40 give a start at corners[2] and an end at corners[3].
	/// </summary>
	void CheckCurve()
    {
		_isCurve = false;
		for (int i = 2; i < _navMeshAgent.path.corners.Length; i++)
		{
			Vector3 directionVector = _navMeshAgent.path.corners[i] - _navMeshAgent.path.corners[i - 1];
			directionVector.y = 0.0f;

			if (directionVector.sqrMagnitude < _curveRadiusThreshold * _curveRadiusThreshold) 
			{	
				if(i == 2)
				{
					_curveStart = (_navMeshAgent.path.corners[i]);
				}

			} 
			else 
			{
				if(i == 2)
				{
					_curveAngle = 0.0f;
					_isCurve = false;
					break;
				}
				_curveAngle = Vector3.Angle(transform.forward, directionVector);
				_curveEnd = _navMeshAgent.path.corners[i-1];
				_isCurve = true;
				break;
			}
		}
	}

    public void Collide(Collision collision)
    {
		// Any car collision cancels the turn-around, curve, skid and reversing states.
		ResetFlags ();
    }

    /// <summary>
    /// Called on enable, when an obstacle is detected, on car collisions and by ThiefListener after
    /// a collision ends.
    /// </summary>
    public void ResetFlags()
    {
		_isTurnAroundAngle = false;
		_isCurve = false;
		_avoidanceBrakingAndReversing = false;
		_navMeshAgent.updatePosition = true;
		_navMeshAgent.updateRotation = true;
		_navMeshAgent.acceleration = _maxAcceleration;
		_navMeshAgent.angularSpeed = _maxAngularSpeed;
		_curveTimeout = 0.0f;
		_curveSkiddingRestoringTimer = 0.0f;
		_curveTimer = 0.0f;
		_doCurveSkidding = false;
    }
}
