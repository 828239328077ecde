/// <summary>
/// How LocomotionPlayer moves the agent across an off-mesh link (jump).
/// </summary>
public enum OffMeshLinkMoveMethod
{
    NormalSpeed,
    Parabola,
    Curve
}
