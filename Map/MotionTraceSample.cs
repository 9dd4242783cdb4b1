using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// One per-frame record of a vessel's drawn position and its ground truth,
    /// kept only while a trace session is on. This is an instrument: the core
    /// viewer's map carries it, so the optimizer's trials do too and spend no
    /// extra budget. It is truth-side datum and appears only in those reports.
    /// </summary>
    [Serializable]
    public struct MotionTraceSample
    {
        public string phase;
        public string entityId;
        public long localMs;
        public long arrivalMs;
        public long snapshotSequence;
        public long baseSequence;
        public long serverMs;
        /// <summary>
        /// Together with partitionId and authorityEpoch, tells which authority produced the report
        /// this frame draws from.
        /// </summary>
        public int sessionGeneration;
        public string partitionId;
        public long authorityEpoch;
        public bool delta;
        public bool positionPresent;
        public double truthLatitude;
        public double truthLongitude;
        public bool intentIncluded;
        public bool intentPresent;
        public bool hasDestination;
        public double destinationLatitude;
        public double destinationLongitude;
        public double speedMps;
        public string targetEntityId;
        public bool tracksMovingTarget;
        public double renderMs;
        public double sampledMs;
        public bool predictionEnabled;
        public bool predicting;
        /// <summary>
        /// Distance between the drawn position and ground truth, in meters.
        /// </summary>
        public double correctionMeters;
        public double drawnLatitude;
        public double drawnLongitude;
    }
}
