/*
 * A one-shot latch: the first TryAlign after construction or Reset succeeds, and later calls fail
 * until Reset.
 */
namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Tracks the one-time authoritative camera alignment.
    /// </summary>
    public sealed class AuthoritativeEntryCameraState
    {
        public bool IsAligned { get; private set; }

        /// <summary>
        /// Returns true only for the call that sets the flag.
        /// </summary>
        public bool TryAlign()
        {
            if (IsAligned)
            {
                return false;
            }

            IsAligned = true;
            return true;
        }

        public void Reset()
        {
            IsAligned = false;
        }
    }
}
