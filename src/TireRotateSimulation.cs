/*
 * Spins four wheel transforms around their local x axis in LateUpdate, using one of four speed
 * sources picked by type. Only the front-left wheel is rotated; the other three copy its local
 * rotation, so all four turn alike. The per-frame angle is simulationAngularSpeed times squared
 * speed times frame time times a squared maximum speed.
 */
using UnityEngine;

public class TireRotateSimulation : MonoBehaviour {

	public enum Type {
		SteeringSimulation,
		Rigidbody,
		NavMeshAgent,
		Blend
	}

	[Tooltip("velocidad angular de la simulación")]
	public float simulationAngularSpeed = 1000f;
	[Tooltip("tranform de la rueda frontal izquierda")]
	public Transform tireFL;
	[Tooltip("tranform de la rueda frontal derecha")]
	public Transform tireFR;
	[Tooltip("tranform de la rueda trasera izquierda")]
	public Transform tireRL;
	[Tooltip("tranform de la rueda trasera derecha")]
	public Transform tireRR;
	public Type type;

	private SteeringSimulation _steeringSimulation;
	private NavMeshAgent _navMeshAgent;
	private Rigidbody _rigidbody;
	private float _deltaSpeed;
	/// <summary>
	/// Squared into the spin for the Rigidbody, NavMeshAgent and Blend modes; the
	/// SteeringSimulation mode uses that component's limits instead.
	/// </summary>
	[HideInInspector] public float maxSpeed;
	private Vector3 _blendVelocity;

	void Awake() {
		_steeringSimulation = GetComponent<SteeringSimulation>();
		_navMeshAgent = GetComponent<NavMeshAgent>();
		_rigidbody = GetComponent<Rigidbody>();
	}

	void LateUpdate () {
		switch(type) {
			case Type.SteeringSimulation:
				Simulate();
				break;
			case Type.Rigidbody:
				RigidbodySimulate();
				break;
			case Type.NavMeshAgent:
				NavMeshAgentSimulate();
				break;
			case Type.Blend:
				BlendSimulate();
				break;
		}
	}

	private void Simulate () {
		if (_steeringSimulation.CheckVelocityThreshold()) {
			_deltaSpeed = simulationAngularSpeed * rigidbody.velocity.sqrMagnitude * Time.deltaTime;
			// Forward motion multiplies by maxSpeed², reverse by -maxReverseSpeed², so the wheels
			// spin backward when reversing. Example: speed 10 at 0.02 s with the defaults gives
			// 1000·100·0.02·2500 = 5,000,000 degrees.
			if (_steeringSimulation.isForwarding) _deltaSpeed *= _steeringSimulation.maxSpeed * _steeringSimulation.maxSpeed;
			else _deltaSpeed *= -(_steeringSimulation.maxReverseSpeed * _steeringSimulation.maxReverseSpeed);
			tireFL.Rotate(Vector3.right, _deltaSpeed, Space.Self);
			tireFR.localRotation = tireFL.localRotation;
			tireRL.localRotation = tireFL.localRotation;
			tireRR.localRotation = tireFL.localRotation;
		}
	}

	private void RigidbodySimulate () {
		// GetComponent in Awake leaves this null when the object has no Rigidbody, so the mode
		// then does nothing.
		if (_rigidbody == null) return;
		if (_rigidbody.velocity.sqrMagnitude > 1f) {
			_deltaSpeed = simulationAngularSpeed * _rigidbody.velocity.sqrMagnitude * Time.deltaTime;
			_deltaSpeed *= maxSpeed * maxSpeed;
			tireFL.Rotate(Vector3.right, _deltaSpeed, Space.Self);
			tireFR.localRotation = tireFL.localRotation;
			tireRL.localRotation = tireFL.localRotation;
			tireRR.localRotation = tireFL.localRotation;
		}
	}

	private void NavMeshAgentSimulate () {
		if (_navMeshAgent == null) return;
		if (_navMeshAgent.velocity.sqrMagnitude > 1f) {
			_deltaSpeed = simulationAngularSpeed * _navMeshAgent.velocity.sqrMagnitude * Time.deltaTime;
			_deltaSpeed *= maxSpeed * maxSpeed;
			tireFL.Rotate(Vector3.right, _deltaSpeed, Space.Self);
			tireFR.localRotation = tireFL.localRotation;
			tireRL.localRotation = tireFL.localRotation;
			tireRR.localRotation = tireFL.localRotation;
		}
	}

	private void BlendSimulate () {
		if (_navMeshAgent == null || _rigidbody == null) return;
		// Prefers the agent's velocity whenever it is nonzero and falls back to the body's.
		if (_navMeshAgent.velocity.sqrMagnitude > 0f) {
			_blendVelocity = _navMeshAgent.velocity;
		}
		else {
			_blendVelocity = _rigidbody.velocity;
		}
		if (_blendVelocity.sqrMagnitude > 1f) {
			_deltaSpeed = simulationAngularSpeed * _blendVelocity.sqrMagnitude * Time.deltaTime;
			_deltaSpeed *= maxSpeed * maxSpeed;
			tireFL.Rotate(Vector3.right, _deltaSpeed, Space.Self);
			tireFR.localRotation = tireFL.localRotation;
			tireRL.localRotation = tireFL.localRotation;
			tireRR.localRotation = tireFL.localRotation;
		}
	}
}
