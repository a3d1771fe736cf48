/// <summary>
/// State of the police team's chase, worked out by PoliceTeamAI every frame.
/// </summary>
public enum PersuitState {
    Normal,
    Persuiting,
    Escaping,
    Escaped,
    Arresting,
    Arrested
}
