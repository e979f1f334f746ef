namespace FMOD
{
	/// <summary>
	/// These are compile-time constants, so replacing the native fmod library means updating them
	/// by hand.
	/// </summary>
	public class VERSION
	{
		public const int    number = 0x00011010;		/* Hardcoded - Ideally comes from DLL.  We don't want a version lookup to happen at load time in C#! */
		public const string dll    = "fmod";			/* Hardcoded - Ideally comes from DLL.  We don't want a version lookup to happen at load time in C#! */
	}

    /// <summary>
    /// Limits mirrored from the native headers. Changing them here does not change the library.
    /// </summary>
    public class CONSTANTS
    {
        public const int MAX_CHANNEL_WIDTH = 32;   /* For 3D geometry occlusion. Must be the same in wrl.h and fmod.h! */
        public const int MAX_LISTENERS = 8;        /* Maximum number of listeners supported.  Number of listeners for this platform is in FMOD_CAPS. */
        public const int REVERB_MAXINSTANCES = 4;  /* Maximum number of reverb instances supported. */
        public const int MAX_SYSTEMS = 8;          /* Maximum number of nested System objects allowed. */
    }
}
