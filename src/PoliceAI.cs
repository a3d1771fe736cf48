/*
 * Runs one police car's part in a chase. A trigger contact with a vehicle on a pursuable layer
 * asks the shared PoliceTeamAI to start a team pursuit, and the team then drives each car through
 * the start, repath, stop and reset calls below. Each frame Update caches the vector, distance and
 * signed angle to the target, and the radius checks read that cache. Steering goes to
 * SteeringNavAgent, which gets a destination predicted from the target's velocity.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SteeringNavAgent))]
public class PoliceAI : MonoBehaviour {
    public PoliceTeamAI policeTeamAI;

    [HideInInspector] public GameObject target;
    [HideInInspector] public PoliceAIState state;
    [HideInInspector] public PoliceAIAproachRole aproachRole;
    [HideInInspector] public float signedAngleToTarget;

    /// <summary>
    /// Pose recorded in Start and restored by ResetPosition when the team abandons a chase.
    /// </summary>
    private Vector3 _originPosition;
    private Quaternion _originRotation;
    private SteeringNavAgent _steeringNavAgent;
    /// <summary>
    /// Both predicted destinations start at zero, so the first UpdateDestination repaths unless the
    /// prediction lies within the threshold of the world origin.
    /// </summary>
    private Vector3 _predictedDestination;
    private Vector3 _relativeToTarget;
    private Vector3 _directionToTarget;
    private float _distanceToTarget;
    private PoliceLights _policeLights;
    private AudioSource _audioSource;
    private Vector3 _lastPredictedDestination;

    public Vector3 halfSizes {
        get {
            return _steeringNavAgent.halfSizes;
        }
    }

    private void Awake () {
        if (policeTeamAI == null) {
            Debug.LogError("Falta setear el police team, arrastrar un gameobject con el script PoliceTeamAI");
        }
        _steeringNavAgent = GetComponent<SteeringNavAgent>();
        _policeLights = GetComponentInChildren<PoliceLights>();
        _audioSource = GetComponent<AudioSource>();
    }

    private void Start() {
        _originPosition = transform.position;
        _originRotation = transform.rotation;
    }

    private void Update() {
        if (HasTarget()) {
            // Cached so the radius checks, called by the team, compare squared lengths without a
            // square root; they see the value from this car's latest Update.
            _relativeToTarget = target.transform.position - transform.position;
            _distanceToTarget = _relativeToTarget.magnitude;
            _directionToTarget = _relativeToTarget.normalized;
            signedAngleToTarget = _steeringNavAgent.SignedAngle(transform.forward, _directionToTarget, Vector3.up);
        }
    }

    private void OnTriggerEnter(Collider collider) {
        // The root object is used so the whole vehicle becomes the target even when a child
        // collider touched the trigger.
        if (CheckPersuitTrigger(collider.gameObject.layer)) {
            // With a positive reactingDelay the team start is deferred by a coroutine; the target
            // is captured now, so it is the vehicle that touched.
            if (policeTeamAI.reactingDelay > 0) {
                StartCoroutine(NotifyPoliceTeamAIStartPersuit(collider.transform.root.gameObject));
            } else {
                policeTeamAI.BeginTeamPersuit(collider.transform.root.gameObject);    
            }
        }
    }

    private IEnumerator NotifyPoliceTeamAIStartPersuit(GameObject target) {
        yield return new WaitForSeconds(policeTeamAI.reactingDelay);
        policeTeamAI.BeginTeamPersuit(target);
    }

    public bool IsTargetInEscapingRadius() {
        if (!HasTarget()) {
            return false;
        }

        return _relativeToTarget.sqrMagnitude <= policeTeamAI.sqrEscapingRadius;
    }

    public bool IsTargetInCatchingRadius() {
        if (!HasTarget()) {
            return false;
        }

        return _relativeToTarget.sqrMagnitude <= policeTeamAI.sqrCatchingRadius;
    }

    public bool IsPersecuiting() {
        return (state == PoliceAIState.Persuiting);
    }

    public bool IsNotPersecuiting() {
        return !IsPersecuiting();
    }

    public void BeginPersuit(GameObject target) {
        this.target = target;
        state = PoliceAIState.Persuiting;
        UpdateDestination();
        _policeLights.TurnOn();
        StartCoroutine(AudioSourcePlay());
    }

    private IEnumerator AudioSourcePlay() {
        // A random delay of 0.25 to 1 second staggers the sirens so cars started together do not
        // play in unison.
        yield return new WaitForSeconds(Random.Range(0.25f, 1.0f));
        _audioSource.Play();
    }

    public void EndPersuit() {
        _steeringNavAgent.StopFollowing();
        _steeringNavAgent.ClearPath();
    }

    public void StopCar() {
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
    }

    public void StopPersuit() {
        _policeLights.TurnOff();
        _audioSource.Stop();
    }

    public void ClearTarget() {
        // Idle makes IsPersecuiting false, which is what the team's Update uses to tell whether
        // any chase is running.
        state = PoliceAIState.Idle;
        target = null;
    }

    public void ResetPosition() {
        transform.position = _originPosition;
        transform.rotation = _originRotation;
    }

    private bool CheckPersuitTrigger(int layer) {
        // True only while idle and only when the layer's bit is set in the mask; for example,
        // layer 8 tests bit 1 << 8 = 256.
        if (IsNotPersecuiting() && ((policeTeamAI.persuitCollisionMask.value & (1 << layer)) > 0)) {
            return true;
        }
        return false;
    }

    private void RePath(Vector3 destination) {
        _steeringNavAgent.SetDestination(destination);
        _steeringNavAgent.StartFollowing();
    }

    public void UpdateDestination() {
        if (HasTarget()) {
            _lastPredictedDestination = _predictedDestination;
            // Leads the target by its velocity over precictionTime: a target at (0,0,0) moving at
            // (10,0,0) with 0.5 gives (5,0,0).
            _predictedDestination = target.transform.position + (target.rigidbody.velocity * policeTeamAI.precictionTime);
            // Squared distance against the squared threshold: with 0.15 that is 0.0225, so a
            // prediction that shifts less than 0.15 keeps the current path.
            if ((_lastPredictedDestination - _predictedDestination).sqrMagnitude > policeTeamAI.sqrPredictedDesinationThreshold) {
                RePath(_predictedDestination);
            }
        }
    }

    private bool HasTarget() {
        return target != null;
    }
}
