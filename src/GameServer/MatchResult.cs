namespace GameServer
{
    /// <summary>
    /// Outcome of a battle. Only a victory is rewarded.
    /// </summary>
    public enum MatchResult
    {
        Victory,
        Defeat
    }
}
