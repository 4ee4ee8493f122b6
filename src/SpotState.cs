/// <summary>
/// Lifecycle of a spot: new, active, or mid-animation.
/// </summary>
public enum SpotState
{
	New,
	Active,
	Animating,
}
