/// <summary>
/// Whether one police car is idle or pursuing its target.
/// </summary>
public enum PoliceAIState {
    Idle,
    Persuiting
}
