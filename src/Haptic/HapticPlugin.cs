using UnityEngine;

namespace Haptic {
    /// <summary>
    /// Kinds of haptic feedback a device may play.
    /// </summary>
    public enum FeedBackType
    {
    }

    /// <summary>
    /// A <c>HapticPlugin</c> instance contains all the interfaces to the haptic vibration.
    /// </summary>
    public static class HapticPlugin
    {
        /// <summary>
        /// Does nothing for any feedback type, so callers get no vibration on any device.
        /// </summary>
        public static void Generate(FeedBackType type)
        {

        }

        /// <summary>
        /// Always reports no support, which lets callers skip haptic calls altogether.
        /// </summary>
        public static bool IsSupported()
        {
            return false;
        }
    }

}
