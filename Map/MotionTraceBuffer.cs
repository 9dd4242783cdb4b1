using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Fixed-capacity trace recorder covering a 30 s window of up to 8192
    /// samples. The sample array is allocated once and reused; all access is
    /// serialized by a lock.
    ///
    /// <see cref="Truncated"/> reports whether the last recording stopped
    /// because the capacity was full.
    /// </summary>
    public sealed class MotionTraceBuffer
    {
        public const int Capacity = 8192;
        public const long DurationMs = 30000L;

        public bool Truncated
        {
            get
            {
                lock (_gate)
                {
                    return _truncated;
                }
            }
        }

        private readonly object _gate = new object();
        private MotionTraceSample[] _samples;
        private int _count;
        private long _startedAt;
        private bool _recording;
        private bool _truncated;

        public void Start(long nowMs)
        {
            lock (_gate)
            {
                if (_samples == null)
                {
                    _samples = new MotionTraceSample[Capacity];
                }
                // Only the used part of the array is cleared, since the array itself is reused
                // across recordings.
                Array.Clear(_samples, 0, _count);
                _count = 0;
                _startedAt = nowMs;
                _recording = true;
                _truncated = false;
            }
        }

        /// <summary>
        /// Returns false when not recording; self-stops on localMs past the
        /// window or when the capacity is full (the latter sets truncated).
        /// </summary>
        public bool TryAdd(MotionTraceSample sample)
        {
            lock (_gate)
            {
                // Samples dated before Start are rejected without stopping the recording.
                if (!_recording || sample.localMs < _startedAt)
                {
                    return false;
                }
                if (sample.localMs - _startedAt > DurationMs || _count == Capacity)
                {
                    // Truncated is true only when capacity ended the recording, not when the 30 s
                    // window did.
                    _truncated = _count == Capacity;
                    _recording = false;
                    return false;
                }
                _samples[_count++] = sample;
                return true;
            }
        }

        /// <summary>
        /// Returns a copy, so the caller's array is unaffected by the next Start reusing the
        /// buffer.
        /// </summary>
        public MotionTraceSample[] StopAndCopy()
        {
            lock (_gate)
            {
                _recording = false;
                var copy = new MotionTraceSample[_count];
                if (_count > 0)
                {
                    Array.Copy(_samples, copy, _count);
                }
                return copy;
            }
        }
    }
}
