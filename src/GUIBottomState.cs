/// <summary>
/// Three states for the bottom GUI: none, opened or closed.
/// </summary>
public enum GUIBottomState
{
    None,
    Opened,
    Closed,
}
