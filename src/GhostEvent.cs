namespace TeldaLin
{
    /// <summary>
    /// None is 0, so an unassigned field reads None.
    /// </summary>
    public enum GhostEvent
    {
        None,
        Start, // startFinish Gate first passage -> new lap start
        Lap, //lap counter changed
        Finish, // all laps done
        Gate, // race boat passed non-start gate
        Repair // race boat finished repair
    }
}
