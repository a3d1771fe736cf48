/*
 * Maps keys each frame onto SteeringSimulation flags: W forward, S reverse, D right, A left and
 * Space hand brake. PoliceTeamAI disables it on the target at arrest.
 */
using UnityEngine;

[RequireComponent(typeof(SteeringSimulation))]
public class SteeringController : MonoBehaviour {
    private SteeringSimulation _steeringSimulation;
    private NavMeshPath _path;

    private void Awake() {
        _steeringSimulation = GetComponent<SteeringSimulation>();
    }

    private void Update() {
        _steeringSimulation.forward = Input.GetKey(KeyCode.W);
        _steeringSimulation.reverse = Input.GetKey(KeyCode.S);
        _steeringSimulation.right = Input.GetKey(KeyCode.D);
        _steeringSimulation.left = Input.GetKey(KeyCode.A);
        _steeringSimulation.handBraking = Input.GetKey(KeyCode.Space);
    }
}
