/*
 * Moves a Rigidbody car from six boolean inputs that another component sets each frame, usually
 * after ResetSteering. Every physics step it caps speed by direction of travel and records whether
 * the velocity points within 90° of the car's forward. It then either applies the hand brake and
 * stops there, or turns when moving and applies throttle or braking force. Throttle and brake ramp
 * up logarithmically from timers that start on the first step an input is held and reset when it
 * is released.
 */
using UnityEngine;

[RequireComponent(typeof (Collider))]
[RequireComponent(typeof (Rigidbody))]
public class SteeringSimulation : MonoBehaviour {
	[Tooltip("aceleración máxima")]
	public float acceleration = 1100f;
	[Tooltip("aceleración inicial, simula un arranque rápido")]
	public float startAcceleration = 200f;
	[Tooltip("tiempo en el que debe alcanzar la aceleración máxima")]
	public float maxAccelerationTime = 5f;
	[Tooltip("desaceleración máxima")]
	public float brakeMaxDeceleration = 500f;
	[Tooltip("tiempo en el que debe alcanzar la desaceleración máxima")]
	public float maxBreakDecelerationTime = 3f;
	[Tooltip("velocidad máxima")]
	public float maxSpeed = 50f;
	[Tooltip("velocidad angular")]
	public float angularSpeed = 150f;
	[Tooltip("máxima velocidad en retroceso")]
	public float maxReverseSpeed = 5f;
	[Tooltip("posición del centro de masa")]
	public Transform centerOfMass;
	[Tooltip("umbral utilizado para determinar si está en movimiento el coche o no")]
	public float velocityThreshold = 1f;
	[Tooltip("distancia desde el centro del coche al suelo, usado en el raycast para comprobar que está \"grounded\"")]
	public float groundRayDistance = 0.1f;
	[Tooltip("layers de suelo para el grounded raycast")]
	public LayerMask groundMask = -1;
	/// <summary>
	/// True when the velocity is within 90° of forward; turning, braking and the speed cap all read
	/// it.
	/// </summary>
	public bool isForwarding { get; set; }
	public bool forward { get; set; }
	public bool braking { get; set; }
	public bool handBraking { get; set; }
	public bool left { get; set; }
	public bool right { get; set; }
	public bool reverse { get; set; }

	private float _speed;
	private float _angle;
	private Vector2 _planarVelocity;
	private Vector3 _halfSizes;
	private Vector3 _center;
	/// <summary>
	/// Ramp timers hold 0 while the ramp is not running.
	/// </summary>
	private float _auxThrottle;
	private float _auxBrakeDeceleration;
	private float _throttleTimer;
	private float _throttle;
	private float _brakeDecelerationTimer;
	/// <summary>
	/// Current ramped braking acceleration, 0 whenever braking is released.
	/// </summary>
	[HideInInspector] public float brakeDeceleration;

	void Start() {
		rigidbody.centerOfMass = centerOfMass.localPosition;
		_halfSizes = collider.bounds.size * 0.5f;
		_center = collider.bounds.center;
	}

	void FixedUpdate() {
		// LimitVelocity uses isForwarding from the previous step, since SetAngle refreshes it only
		// afterward.
		LimitVelocity();
		SetAngle();
		if (handBraking) {
			HandBrake();
			return;
		}
		if (CheckVelocityThreshold()) {
			Turn();
		}
		Accelerate();
	}

	public void ResetSteering () {
		forward = false;
		right = false;
		left = false;
		braking = false;
		handBraking = false;
		reverse = false;
	}

	public bool CheckVelocityThreshold () {
		_planarVelocity = new Vector2(rigidbody.velocity.x, rigidbody.velocity.z);
		return _planarVelocity.sqrMagnitude > velocityThreshold * velocityThreshold;
	}

	public bool IsGrounded() {
		_center = collider.bounds.center;
		return Physics.Raycast(_center, -transform.up, groundRayDistance, groundMask);
	}

	private bool CheckVelocityLimit (float limit) {
		return rigidbody.velocity.sqrMagnitude > limit * limit;
	}

	private void SetAngle () {
		_angle = Vector3.Angle(rigidbody.velocity, transform.forward);
		isForwarding = _angle <= 90f;
	}

	/// <summary>
	/// Only one force applies: forward wins over braking, and braking over reverse. Brake force
	/// opposes the travel direction and is skipped below velocityThreshold.
	/// </summary>
	private void Accelerate() {

		if( !IsGrounded() ) { return; }
		if (forward || reverse) IncreaseThrottle();
		if (braking) IncreaseBreakDeceleration();
		if (!forward && !reverse) ResetThrottle();
		if (!braking) ResetBreakDeceleration();
		if (forward) {
			rigidbody.AddForce(transform.forward * _throttle, ForceMode.Acceleration);
		} 
		else if(braking) {
			if (CheckVelocityThreshold()) {
				rigidbody.AddForce(transform.forward * (isForwarding ? -1f : 1f) * brakeDeceleration, ForceMode.Acceleration);
			}
		}
		else if(reverse) {
			rigidbody.AddForce(transform.forward * -_throttle, ForceMode.Acceleration);
		}
	}

	/// <summary>
	/// Rotates around up, flipped when moving backward, then realigns the whole velocity with the
	/// new forward at the same speed (negated when backward), which removes any sideways slide.
	/// </summary>
	private void Turn() {

		if( !IsGrounded() ) { return; }
		if (right || left) {
			if (!handBraking) {
				transform.Rotate((isForwarding ? 1f : -1f) * Vector3.up, (right ? 1f : -1f) * angularSpeed * Time.fixedDeltaTime);
				_speed = rigidbody.velocity.magnitude;
				if (!isForwarding) {
					_speed = -_speed;
				}
				rigidbody.velocity = transform.forward * _speed;
			}
		}
	}

	private void HandBrake() {
		// Below velocityThreshold the body is frozen outright.
		if (CheckVelocityThreshold()) {
			// Capped at what stops the car in this step, so the brake doesn't push it back the other way.
			rigidbody.AddForce(transform.forward * (isForwarding ? 1f : -1f) * -Mathf.Min(brakeMaxDeceleration, rigidbody.velocity.magnitude / Time.fixedDeltaTime), ForceMode.Acceleration);
		} 
		else {
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
		}
	}

	private void LimitVelocity() {
		if (isForwarding && CheckVelocityLimit(maxSpeed)) {
			rigidbody.velocity = rigidbody.velocity.normalized * maxSpeed;
		} 
		else if (!isForwarding && CheckVelocityLimit(maxReverseSpeed)) {
			rigidbody.velocity = rigidbody.velocity.normalized * maxReverseSpeed;
		}
	}

	private void IncreaseThrottle () {
		if (_throttleTimer == 0f) _throttleTimer = Time.time;
		// The fraction stops updating after maxAccelerationTime. Example: 2.5 s into a 5 s ramp,
		// log10(1.5)·1100 ≈ 194, raised to 200 by the floor.
		if (Time.time - _throttleTimer <= maxAccelerationTime) _auxThrottle = (Time.time - _throttleTimer) / maxAccelerationTime;
		_throttle = Mathf.Log10(_auxThrottle + 1f) * acceleration;
		if (_throttle < startAcceleration) {
			_throttle = startAcceleration;
		}
		else if (_throttle > acceleration) {
			_throttle = acceleration;
		}
	}

	private void IncreaseBreakDeceleration () {
		if (_brakeDecelerationTimer == 0f) _brakeDecelerationTimer = Time.time;
		// At full ramp log10(2) · 500 ≈ 151 is the highest value reached.
		if (Time.time - _brakeDecelerationTimer <= maxBreakDecelerationTime) _auxBrakeDeceleration = (Time.time - _brakeDecelerationTimer) / maxBreakDecelerationTime;
		brakeDeceleration = Mathf.Log10(_auxBrakeDeceleration + 1f) * brakeMaxDeceleration;
		if (brakeDeceleration > brakeMaxDeceleration) brakeDeceleration = brakeMaxDeceleration;
	}

	private void ResetThrottle () {
		_throttleTimer = 0f;
		_throttle = 0f;
		_auxThrottle = 0f;
	}

	private void ResetBreakDeceleration () {
		_brakeDecelerationTimer = 0f;
		brakeDeceleration = 0f;
	}
}
