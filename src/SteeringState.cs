/// <summary>
/// What SteeringNavAgent asks of SteeringSimulation this frame.
/// </summary>
public enum SteeringState {
    Idle,
    Forwarding,
    Braking,
    Reversing,
    ReversingBraking,
    Stopping
}
