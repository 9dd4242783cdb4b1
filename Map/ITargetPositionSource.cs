namespace WalkingSkeleton.Map
{
    // Envelopes keyed by publishing partition. The particular tick a
    // ship is drawn at can sit between two authorities' reports, so the source
    // may only answer when its two neighbouring reports agree on which partition
    // owns the ship: two owners can serve contradictory positions to the same
    // reader in the same moment, and the drawing must degrade — to the speed
    // roll-out — rather than flicker between them.
    public interface ITargetPositionSource
    {
        // True with the reported position of `entityId` as drawn at this
        // frame's monotonic server time; false if no such position is on-tick
        // (gaps, reset, a contradictory owner, lost knowledge).
        bool TryDrawn(string entityId, out double latitude, out double longitude);
    }
}
