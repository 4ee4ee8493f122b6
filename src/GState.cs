/// <summary>
/// Game-flow phases: none, playing, paused, starting and finishing a level.
/// </summary>
public enum GState
{
    None,
    LevelPlaying,
    LevelPaused,
    LevelStarting,
    LevelFinishing,
}
