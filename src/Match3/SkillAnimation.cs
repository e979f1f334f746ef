namespace Match3
{
    /// <summary>
    /// Animation of a hero or enemy skill, played by the client; the shared logic reads none of it.
    /// </summary>
    public class SkillAnimation
    {
    }
}
