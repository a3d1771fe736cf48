/*
 * Drives a car along a NavMesh path by turning path corners into the boolean inputs of a
 * SteeringSimulation on the same object. Each Update starts a follow if StartFollowing was called
 * and a valid path exists. It then recomputes the current corner, the flat offset and signed angle
 * to it, a speed-based look-ahead distance and the ray poses. While following, the current
 * SteeringState picks the next state, and SteeringStateExecution writes that state out as drive,
 * brake and turn flags. Callers plan with SetDestination and then call StartFollowing; ClearPath
 * and StopFollowing end the follow.
 */
using UnityEngine;

[RequireComponent (typeof (SteeringSimulation))]
public class SteeringNavAgent : MonoBehaviour {
	[Tooltip("Tipo de acción al llegar al último corner del path")] 
	public SteeringActionAtEnd steeringActionAtEnd = SteeringActionAtEnd.Stop;
	[Tooltip("Layers a evitar colisiones. Se comprueba con los raycasts de forward y backward")]
	public LayerMask avoidingLayerMask;
	[Tooltip("Ángulo cerrado, se usa para frenar más si el ángulo de giro al corner del path es mayor/igual que este valor.")]
	public float acuteAngle = 80f;
	[Tooltip("velocidad minima al girar en corners con ángulo cerrado, se frena sin disminuir la velocidad a menos que este valor")]
	public float minAcuteAngleTurnSpeed = 5f;
	[Tooltip("velocidad máxima al girar en corners con ángulo cerrado, se girar al menos a esta velocidad")]
	public float maxAcuteAngleTurnSpeed = 20f;
	[Tooltip("tiempo en que debe alcanzar un valor entre el mínimo y el máximo de velocidad al frenar para girar en ángulos cerrados")]
	public float acuteAngleTurnTimeToDesireSpeed = 2f;
	[Tooltip("máximo ángulo entre un punto y el coche que se considera un buen ángulo para no desacelerar")]
	public float alignedAngleThreshold = 30f;
	[Tooltip("ángulo utilizado para optimizar el path, si el siguiente corner está a menos de este ángulo, se pasa directamente a dicho punto")]
	public float optimizedAngleThreshold = 5f;
	/// <summary>
	/// Current driving mode, read by SteeringStateExecution every frame and rewritten by the
	/// decision methods, Update and StopFollowing.
	/// </summary>
	[HideInInspector] public SteeringState state;
	[Tooltip("la distancia del ray de colision se modifica en funcion de tiempo de frenado, si es inferior a este valor, entonces el rayo toma esta distancia")]
	public float minRayDistanceFactor = 1.5f;
	/// <summary>
	/// Half of the collider's world bounds, taken once in Start; z is the length scale for corner
	/// arrival, ray origins and ray length.
	/// </summary>
	[HideInInspector] public Vector3 halfSizes;
	[Tooltip("umbral de velocidad en el que se considera frenado")]
	public float stoppedVelocityThreshold = 0.25f;
	[Tooltip("cálculo y reset del coche automático")]
	public bool autoRespawn = true;
	[Tooltip("tiempo en el que se encuentra en el loop eterno de adelante-atras")]
	public float forwardBugThreshold = 1f;
		
	[HideInInspector] public SteeringSimulation steeringSimulation;
	/// <summary>
	/// ClearPath replaces this with a fresh object, so each CalculatePath fills a new instance.
	/// </summary>
	private NavMeshPath _path;
	private Vector3 _destination;
	/// <summary>
	/// -1 after ClearPath, 0 after SetDestination (the path's start point) and 1 once
	/// BeginFollowOfPath runs.
	/// </summary>
	private int _currentCornerIndex = -1;
	private RaycastHit _forwardRaycastHit;
	private Ray _forwardRay;
	private Ray _reverseRay;
	private bool _forwardRayCollision;
	private bool _reverseRayCollision;
	/// <summary>
	/// _start asks Update to begin following on its next frame; _following gates all decision
	/// making.
	/// </summary>
	private bool _following;
	private bool _start;
	/// <summary>
	/// Look-ahead distance recomputed every frame from the current speed; used for corner proximity
	/// and to lengthen the rays.
	/// </summary>
	private float _maxDecelerationDistance;
	/// <summary>
	/// Horizontal offset from the car to the current corner, with y zeroed.
	/// </summary>
	private Vector3 _relative;
	/// <summary>
	/// Degrees from the car's forward to _relative around world up, positive when the corner lies
	/// to the right.
	/// </summary>
	private float _signedAngle;
	private Vector3 _respawnPosition;
	private Quaternion _respawnRotation;
	private float _respawnThreshold = 0.01f;
	/// <summary>
	/// Time the stall was first seen; 0 means no stall timer is running.
	/// </summary>
	private float _lastMovingTime;
	private float _respawnTimeout = 2f;
	private float _rayLength = 1.5f;
	/// <summary>
	/// Start time of the sharp-corner slowdown; 0 means no slowdown is running.
	/// </summary>
	private float _startAcuteAngleTurnTimer;
	/// <summary>
	/// With _firstForwardBug, this times how long the car stays stopped while forwarding; 0 and
	/// true mean the timer is idle.
	/// </summary>
	private float _forwardBugLastTime;
	private bool _firstForwardBug = true;

	void Awake () {
		steeringSimulation = GetComponent<SteeringSimulation>();
		_path = new NavMeshPath();
		_forwardRay = new Ray();
		_reverseRay = new Ray();
	}
	
	void Start () {
		halfSizes = collider.bounds.size * 0.5f;
		_respawnPosition = transform.position;
		_respawnRotation = transform.rotation;
	}

	void Update () {
		// _start is set by StartFollowing; once a valid path exists the follow begins at corner 1,
		// and Forwarding is forced unless the car is already forwarding, reversing or braking
		// (forward or out of a reverse).
		if (_start) {
			if (HasPath()) { 
				BeginFollowOfPath();
				if (state != SteeringState.Forwarding && state != SteeringState.Reversing && state != SteeringState.Braking && state != SteeringState.ReversingBraking) {
					state = SteeringState.Forwarding;
				}
			}
			else if (state != SteeringState.Idle) {
				state = SteeringState.Stopping;
			}
		}
		// Parameters refresh every frame even when not following, so the execution step still
		// steers from a current angle.
		UpdateParameters();
		SteeringDecisionMaking();
		SteeringStateExecution();
	}

	/// <summary>
	/// The respawn check runs even when not following. The state checks are sequential ifs, so a
	/// state set by one handler can be handled again in the same frame: for example, Forwarding
	/// sets Braking, and BrakingDecisionMaking then runs at once.
	/// </summary>
	private void SteeringDecisionMaking() {
		if (autoRespawn) {
			VerificateRespawn();
		}
		if (_following) {
			PreDecisionMaking();
			if (state == SteeringState.Forwarding) ForwardingDecisionMaking();
			if (state == SteeringState.Braking) BrakingDecisionMaking();
			if (state == SteeringState.Reversing) ReversingDecisionMaking();
			if (state == SteeringState.ReversingBraking) ReversingBrakingDecisionMaking();
			if (state == SteeringState.Stopping) StoppingDecisionMaking();
		}
	}

	/// <summary>
	/// Clears every input, then sets them from the state, with a ±2.5° dead band around straight
	/// ahead. The reversing states invert the turn tests: an angle of 10° sets only left, where
	/// forwarding would set right. Inside the band both flags are set.
	/// </summary>
	private void SteeringStateExecution () {
		float alignmentAngle = 2.5f;
		steeringSimulation.ResetSteering();
		switch(state) {
			case SteeringState.Idle:
				break;
			case SteeringState.Forwarding:
				steeringSimulation.forward = true;
				steeringSimulation.right = _signedAngle > alignmentAngle;
				steeringSimulation.left = _signedAngle < -alignmentAngle;
				break;
			case SteeringState.Braking:
				steeringSimulation.braking = true;
				steeringSimulation.right = _signedAngle > alignmentAngle;
				steeringSimulation.left = _signedAngle < -alignmentAngle;
				break;
			case SteeringState.Reversing:
				steeringSimulation.reverse = true;
				steeringSimulation.right = _signedAngle < alignmentAngle;
				steeringSimulation.left = _signedAngle > -alignmentAngle;			
				break;
			case SteeringState.ReversingBraking:
				steeringSimulation.braking = true;
				steeringSimulation.right = _signedAngle < alignmentAngle;
				steeringSimulation.left = _signedAngle > -alignmentAngle;			
				break;
			case SteeringState.Stopping:
				steeringSimulation.handBraking = true;
				steeringSimulation.right = _signedAngle > alignmentAngle;
				steeringSimulation.left = _signedAngle < -alignmentAngle;
				break;
			default:
				break;
		}
	}

	private void PreDecisionMaking () {
		// Recomputing after a corner skip makes the angle and rays point at the new corner before
		// they are used.
		if (OptimizePath()) UpdateParameters();
		// Ray length is 1.5·halfSizes.z plus the look-ahead distance, or plus 1.5 when that
		// distance is 1.5 or less. Example: halfSizes.z 2 and distance 4 give 3 + 4 = 7.
		if (_maxDecelerationDistance > minRayDistanceFactor) {
			_rayLength = halfSizes.z * minRayDistanceFactor + _maxDecelerationDistance;
		}
		else {
			_rayLength = halfSizes.z * minRayDistanceFactor + minRayDistanceFactor;
		}
		if (_rayLength < GetRayDistance()) {
			_rayLength = GetRayDistance();
		}
		_forwardRayCollision = CheckForwardCollision(_rayLength);
		_reverseRayCollision = CheckReverseCollision(_rayLength);
	}

	/// <summary>
	/// Brakes for an obstacle ahead, for a corner sharper than acuteAngle within look-ahead range,
	/// or when off by more than alignedAngleThreshold while faster than minAcuteAngleTurnSpeed.
	/// Otherwise, near the last corner, it applies steeringActionAtEnd.
	/// </summary>
	private void ForwardingDecisionMaking () {
		if (_forwardRayCollision) {
			state = SteeringState.Braking;
		} 
		else if (Mathf.Abs(_signedAngle) > acuteAngle && _relative.sqrMagnitude < _maxDecelerationDistance * _maxDecelerationDistance) {
			state = SteeringState.Braking;
		} 
		else if(!CheckAlignmentAngle (_signedAngle, alignedAngleThreshold) && rigidbody.velocity.sqrMagnitude > minAcuteAngleTurnSpeed * minAcuteAngleTurnSpeed) {
			state = SteeringState.Braking;
		} 
		else {
			if (CheckNearEndPath()) {
				if (steeringActionAtEnd == SteeringActionAtEnd.Stop) {
					state = SteeringState.Stopping;
				} 
				else if (steeringActionAtEnd == SteeringActionAtEnd.Repath) {
					// Replans from the current position to the same destination; following
					// restarts on the next frame at corner 1.
					StartUpFollowOfPath(_destination);
				}
				else if (steeringActionAtEnd == SteeringActionAtEnd.Forward) {
					// ClearPath sets _following to false, so no further decisions run and the car
					// keeps Forwarding, with the angle zeroed so it drives straight.
					ClearPath();
					state = SteeringState.Forwarding;
					_signedAngle = 0f;
				}
			}
		}
		FixEternalForwardBug();
	}

	/// <summary>
	/// Goes back to Forwarding once nothing is ahead and the corner is within
	/// optimizedAngleThreshold, or starts reversing once stopped. The sharp-corner block below runs
	/// afterward and can override that choice.
	/// </summary>
	private void BrakingDecisionMaking () {
		if (!_forwardRayCollision && CheckAlignmentAngle(_signedAngle, optimizedAngleThreshold)) {
			state = SteeringState.Forwarding;
		} 
		else if (CheckStopped()) {
			state = SteeringState.Reversing;
		}
		// For a corner beyond acuteAngle, speed is clamped to maxAcuteAngleTurnSpeed and then
		// eased toward minAcuteAngleTurnSpeed, while the state is forced to Forwarding so the car
		// keeps turning instead of stopping.
		if (Mathf.Abs(_signedAngle) > acuteAngle) {
			if (rigidbody.velocity.sqrMagnitude > maxAcuteAngleTurnSpeed * maxAcuteAngleTurnSpeed) {
				// Clamping restarts the slowdown ramp, because the timer is re-armed just below.
				_startAcuteAngleTurnTimer = 0;
				rigidbody.velocity = rigidbody.velocity.normalized * maxAcuteAngleTurnSpeed;
			}		
			if (_startAcuteAngleTurnTimer == 0) _startAcuteAngleTurnTimer = Time.time;
			// Removes (max − min) / time of speed per second for acuteAngleTurnTimeToDesireSpeed
			// seconds. Example: (20 − 5) / 2 = 7.5 per second.
			if (Time.time - _startAcuteAngleTurnTimer < acuteAngleTurnTimeToDesireSpeed) rigidbody.velocity -= rigidbody.velocity.normalized * ((maxAcuteAngleTurnSpeed - minAcuteAngleTurnSpeed) / acuteAngleTurnTimeToDesireSpeed) * Time.deltaTime;
			state = SteeringState.Forwarding;
		}
		else {
			// Leaving the sharp-corner case resets the ramp, so the next sharp corner starts a
			// fresh one.
			_startAcuteAngleTurnTimer = 0;
		}
	}

	private void StoppingDecisionMaking () {
		// Once stopped, the body is zeroed outright and the agent goes Idle, which keeps
		// VerificateRespawn from counting a stall.
		if (CheckStopped()) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			state = SteeringState.Idle;
		}
	}

	/// <summary>
	/// An obstacle behind replans and brakes out of the reverse. Once aligned and clear ahead, it
	/// replans and drives forward. Both replans restart following on the next frame, and Update
	/// keeps these states.
	/// </summary>
	private void ReversingDecisionMaking () {
		_reverseRayCollision = CheckReverseCollision(_rayLength);
		if (_reverseRayCollision) {
			StartUpFollowOfPath(_destination);
			state = SteeringState.ReversingBraking;
		}		
		else if(CheckAlignmentAngle(_signedAngle, optimizedAngleThreshold) && !_forwardRayCollision) {
			StartUpFollowOfPath(_destination);
			state = SteeringState.Forwarding;
		}
	}

	private void ReversingBrakingDecisionMaking () {
		if (CheckStopped()) {
			state = SteeringState.Forwarding;
		}
	}

	/// <summary>
	/// Without a path IsLastPathCorner reports true, so only the distance test decides.
	/// </summary>
	private bool CheckNearEndPath () {
		return CheckNearCornerPath() && IsLastPathCorner();
	}

	private bool CheckNearCornerPath () {
		return _relative.sqrMagnitude < _maxDecelerationDistance * _maxDecelerationDistance;
	}

	public bool CheckStopped () {
		// Uses the full 3D velocity, so vertical motion counts too; the default 0.25 compares
		// sqrMagnitude with 0.0625.
		return rigidbody.velocity.sqrMagnitude < stoppedVelocityThreshold * stoppedVelocityThreshold;
	}

	public void VerificateRespawn () {
		// Respawn to the start pose after the car has stayed below the stopped threshold for more
		// than _respawnTimeout (2 s) while it should be moving: not when idle or told to stop.
		if (CheckStopped() && state != SteeringState.Idle && state != SteeringState.Stopping) {
			if (_lastMovingTime == 0) {
				_lastMovingTime = Time.time;
			} 
			else if(Time.time - _lastMovingTime > _respawnTimeout) {
				ClearPath();
				transform.position = _respawnPosition;
				transform.rotation = Quaternion.Euler(0f, _respawnRotation.eulerAngles.y, 0f);
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
				_lastMovingTime = 0f;
			}
		}
		else {
			_lastMovingTime = 0f;
		}
		// Together with the tests below, this treats the car as upside down when its up vector
		// points below the horizon (negative y), it is not grounded and it is stopped. The car is
		// then lifted 5 units and set upright at the start heading.
		if (Mathf.Abs(Vector3.Dot(transform.up, Vector3.up)) > _respawnThreshold) {
			if (Mathf.Sign(transform.up.y) != Mathf.Sign(Vector3.up.y) && !steeringSimulation.IsGrounded() && CheckStopped()) {
				ClearPath();
				transform.position = new Vector3(transform.position.x, transform.position.y + 5, transform.position.z);
				transform.rotation = Quaternion.Euler(0f, _respawnRotation.eulerAngles.y, 0f);
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
				_lastMovingTime = 0f;
			}
		}
	}

	/* Updates */

	private void UpdateParameters() {
		// The corner advance uses _relative from the previous call, before the next line refreshes
		// it; the angle, distance and rays then use the refreshed offset.
		UpdateCurrentPathCorner();
		UpdateRelative();
		UpdateSignedAngle();
		UpdateMaxDecelerationDistance();
		UpdateForwardRay();
		UpdateReverseRay();
	}

	private void UpdateCurrentPathCorner () {
		// Advances only from inner corners once within halfSizes.z, so the final corner stays the
		// target and index 0 is never advanced here.
		if (_relative.magnitude < halfSizes.z) {
			if (IsInnerPathCorner(_currentCornerIndex)) SetNextCurrentPathCorner();
		}
	}

	private void UpdateRelative () {
		_relative = currentCornerPath - transform.position;
		// Flattened so height changes along the path affect neither distance nor angle.
		_relative.y = 0;
	}

	private void UpdateSignedAngle () {
		// Without a path there is no corner to turn to, so the car drives straight.
		_signedAngle = HasPath() ? SignedAngle(transform.forward, _relative, Vector3.up) : 0f;
	}

	private void UpdateMaxDecelerationDistance() {
		_maxDecelerationDistance = DecelerationDistance();
	}

	private void UpdateForwardRay () {
		_forwardRayCollision = false;
		// Starts half the height up and one unit ahead of the pivot; the reverse ray starts
		// halfSizes.z behind. The flags are reset here and set again by the casts in
		// PreDecisionMaking.
		_forwardRay.origin = transform.position + transform.up * halfSizes.y + transform.forward;
		_forwardRay.direction = transform.forward;
	}

	private void UpdateReverseRay () {
		_reverseRayCollision = false;
		_reverseRay.origin = transform.position + transform.up * halfSizes.y - transform.forward * halfSizes.z;
		_reverseRay.direction = -transform.forward;
	}
	
	/* Check comportamiento físico */

	private bool CheckForwardCollision () {
		return CheckForwardCollision(GetRayDistance());
	}

	private bool CheckForwardCollision (float distance) {
		return Physics.Raycast(_forwardRay, out _forwardRaycastHit, distance, avoidingLayerMask);
	}

	private bool CheckReverseCollision () {
		return CheckReverseCollision(GetRayDistance());
	}

	private bool CheckReverseCollision (float distance) {
		return Physics.Raycast(_reverseRay, distance, avoidingLayerMask);
	}

	private float GetRayDistance () {
		// Minimum ray length, for example halfSizes.z 2 and factor 1.5 give 3.
		return halfSizes.z * minRayDistanceFactor;
	}

	private bool CheckAlignmentAngle (float signedAngle, float theshold) {
		return -theshold <= signedAngle && signedAngle <= theshold;
	}

	private float DecelerationDistance () {
		// The acceleration terms in the overload cancel, leaving sqrMuzzleVelocity·0.5·deltaTime,
		// which the negation makes positive. Speed 20 with a 0.02 s fixed step gives 0.5·400·0.02
		// = 4.
		return -DecelerationDistance(steeringSimulation.brakeDeceleration, 0f, rigidbody.velocity.sqrMagnitude, Time.fixedDeltaTime);
	}
	
	/// <summary>
	/// After the car stays stopped while forwarding for more than forwardBugThreshold seconds, it
	/// moves to the NavMesh point nearest a spot four half-lengths behind it (within 20 units) and
	/// replans; the first stopped frame only records the time. Separately, when FindClosestEdge
	/// fails at its position, the car snaps to a NavMesh point within 10 units, is set upright at
	/// the start heading and replans.
	/// </summary>
	private void FixEternalForwardBug () {
		NavMeshHit navMeshHit;
		if (CheckStopped() && _firstForwardBug) {
			_forwardBugLastTime = Time.time;
			_firstForwardBug = false;
		}
		else if (CheckStopped() && !_firstForwardBug) {
			if (Time.time - _forwardBugLastTime > forwardBugThreshold) {
				if (NavMesh.SamplePosition(transform.position - transform.forward * halfSizes.z * 4f, out navMeshHit, 20f, 1)) {
					transform.position = navMeshHit.position;
					StartUpFollowOfPath(_destination);
				}					
				_forwardBugLastTime = 0f;
				_firstForwardBug = true;
			}
		}
		else {
			_forwardBugLastTime = 0f;
			_firstForwardBug = true;
		}

		if (!NavMesh.FindClosestEdge(transform.position, out navMeshHit, NavMesh.AllAreas)) {
			if (NavMesh.SamplePosition(transform.position, out navMeshHit, 10, 1)) {
				transform.position = navMeshHit.position;
				transform.rotation = Quaternion.Euler(0f, _respawnRotation.eulerAngles.y, 0f);
				StartUpFollowOfPath(_destination);
			}
		}
	}

	private float DecelerationDistance (float acceleration, float sqrVelocity, float sqrMuzzleVelocity, float deltaTime) {
		return (acceleration + (sqrVelocity - sqrMuzzleVelocity - acceleration)) * 0.5f * deltaTime;
	}

	public float SignedAngle(Vector3 v1, Vector3 v2, Vector3 n) {
		// Atan2 of the part of v1×v2 along n and of v1·v2 gives -180..180 degrees; with n up,
		// forward (0,0,1) to (1,0,0) gives +90.
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	/* Siguiendo un path */

	public bool HasPath() {
		return _path != null && _path.status != NavMeshPathStatus.PathInvalid;
	}
	
	private bool IsLastPathCorner () {
		if (HasPath()) return _currentCornerIndex == _path.corners.Length - 1;
		return true;
	}

	private bool IsInnerPathCorner (int index) {
		// With 3 corners, only index 1 is inner.
		if (HasPath() && _path.corners.Length > 1) return index > 0 && index < _path.corners.Length - 1 ;
		return false;
	}

	/// <summary>
	/// Also halts decisions, because _following becomes false; state is left as it was.
	/// </summary>
	public void ClearPath () {
		_start = false; 
		_following = false; 
		_currentCornerIndex = -1;
		_path.ClearCorners ();
		_path = new NavMeshPath();
	}

	public void SetDestination (Vector3 destination) {
		ClearPath();
		NavMesh.CalculatePath(transform.position, destination, NavMesh.AllAreas, _path);
		_destination = destination;
		// Index 0 is the start point; BeginFollowOfPath moves to 1 when following begins.
		_currentCornerIndex = 0;
	}

	public void StartFollowing () {
		// Only arms the start. Update begins following if HasPath holds; otherwise it sets
		// Stopping unless the car is Idle.
		_start = true;
		_following = false; 
	}

	public void StopFollowing () {
		_start = false;
		_following = false;
		state = SteeringState.Stopping;
	}

	private void SetFirstAsCurrentPathCorner () {
		_currentCornerIndex = 1;
	}

	private void SetNextCurrentPathCorner (int step = 1) {
		// Clamped to [0, Length-1]: with 4 corners, stepping from 3 stays at 3.
		_currentCornerIndex += step;
		if (_currentCornerIndex >= _path.corners.Length) {
			_currentCornerIndex = _path.corners.Length - 1;
		} else if (_currentCornerIndex < 0) {
			_currentCornerIndex = 0;
		}
	}

	private Vector3 RelativeCornerToNext (int index) {
		// Gives the segment to the next corner only for index 0 or inner corners; the last corner,
		// -1 or an empty path give zero, which makes OptimizePath do nothing.
		if (_path.corners.Length > 0) {
			if (index == 0 || IsInnerPathCorner(index)) {
				return _path.corners[index + 1] - _path.corners[index];
			}
		}
		return Vector3.zero;
	}
	
	private Vector3 currentCornerPath {
		get {
			return HasPath() ? _path.corners[_currentCornerIndex] : Vector3.zero;
		}
	}

	private void StartUpFollowOfPath(Vector3 destination) {
		SetDestination(destination);
		StartFollowing();
	}

	private void BeginFollowOfPath () {
		SetFirstAsCurrentPathCorner();
		_start = false;
		_following = true;
	}
	
	/// <summary>
	/// Skips to the next corner when the segment after the current corner lies within
	/// optimizedAngleThreshold of the heading and a ray from the car, 5% longer than the gap to
	/// that corner, hits nothing in avoidingLayerMask. It advances at most one corner per call.
	/// </summary>
	private bool OptimizePath () { 
		Vector3 relativeCornerToNext = RelativeCornerToNext(_currentCornerIndex);
			if (relativeCornerToNext.sqrMagnitude > 0) {
			float nextAngle = Mathf.Abs(SignedAngle(transform.forward, relativeCornerToNext, Vector3.up));
			if (CheckAlignmentAngle (nextAngle, optimizedAngleThreshold)) {
				Ray ray = new Ray(transform.position, (_path.corners[_currentCornerIndex + 1] - transform.position).normalized);
				if (!Physics.Raycast(ray, (_path.corners[_currentCornerIndex + 1] - ray.origin).magnitude * 1.05f, avoidingLayerMask)) {
					SetNextCurrentPathCorner();
					return true;
				}
			}
		}
		return false;
	}
}
