namespace TeldaLin
{
    /// <summary>
    /// Valid is 0, so an unassigned TrackStatus reads as Valid.
    /// </summary>
    public enum TrackStatus
    {
        Valid,              // Track passes validation
        MissingStart,       // No start definition
        MissingGate,        // No gate definitions
        InvalidGateOrder,   // Gates not in valid order (ordinal or topological)
        MissingSuccessfulPass,  // Cannot drive from start back to start
        Error               // Some other error occurred
    }
}
