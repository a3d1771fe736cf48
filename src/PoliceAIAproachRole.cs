/// <summary>
/// Side from which a police car closes in on its target; PoliceTeamAI hands them out as 0 to 4.
/// </summary>
public enum PoliceAIAproachRole {
    Normal,
    Right,
    Left,
    Front,
    Back
}
