namespace GameServer
{
    /// <summary>
    /// Tutorial steps in order. Each name is a key of the tutorial's StepData.
    /// </summary>
    public enum TutorialStep
    {
        Intro,
        Complete
    }
}
