/// <summary>
/// What SteeringNavAgent does on reaching the last corner of its path.
/// </summary>
public enum SteeringActionAtEnd {
    Stop,
    Repath,
    Forward
}
