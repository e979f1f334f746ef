namespace GameServer.Match3
{
    /// <summary>
    /// The five block colours of the board; each hero and enemy has one.
    /// </summary>
    public enum BlockType
    {
        Block1,
        Block2,
        Block3,
        Block4,
        Block5
    }
}
