using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Player self-trip render simulation and reconciliation core. Pure state, no UnityEngine, no route
    /// network, no native surface.
    ///
    /// <para>Instant tap response is separate from confirmed reporting. A tap starts a local simulated walk to the
    /// clicked destination, latches it optimistically, then requests the move; the authoritative server stays truth.
    /// On a confirming echo with the same target this core keeps the simulated walk; on a different server target
    /// it adopts that target; on rejection/timeout/failure it blends to truth.</para>
    ///
    /// <para>The reconciliation error is absorbed into a decaying offset while it stays within
    /// <see cref="HardSnapOffsetMeters"/>, otherwise it hard snaps.</para>
    /// </summary>
    public sealed class SelfMotionReconciler
    {
        // Locally owned offset decay timing.
        public const double OffsetDecayHalfLifeSeconds = 0.15;
        // Mobile-safe budget.
        public const double HardSnapOffsetMeters = 40.0;
        /// <summary>
        /// Truth within this distance of the predicted endpoint counts as arrived when the server
        /// reports no move target.
        /// </summary>
        public const double ArrivalEpsilonMeters = 0.5;

        // Target equality tolerance, degrees.
        public const double TargetEpsilonDegrees = 1e-9;
        public const double AckTimeoutSeconds = 2.0;
        public const int MaxRetries = 3;
        public const double DefaultCooldownSeconds = 0.25;

        private bool _active;
        private bool _hasTruth;
        private double _truthLat;
        private double _truthLon;
        private bool _hasSim;
        private double _simLat;
        private double _simLon;
        private bool _hasSimTarget;
        private double _simTargetLat;
        private double _simTargetLon;
        private double _offsetLat;
        private double _offsetLon;
        private bool _hasPrediction;
        private double _predictedLat;
        private double _predictedLon;
        private long _pendingSeq;
        private bool _awaitingAck;
        private double _sentAt;
        private int _retries;
        private bool _sendWanted;
        private double _nextSendAllowedAt;
        /// <summary>
        /// Highest processed-input id echoed so far, used to detect the echo going backwards.
        /// </summary>
        private long _maxEchoLpi;

        /// <summary>
        /// True once the first echoed snapshot latched truth and the local simulation runs.
        /// </summary>
        public bool IsActive => _active;

        /// <summary>True while the simulated endpoint has an active movement target (raycast anchor eligibility).</summary>
        public bool IsWalkingRender => _hasSimTarget;

        /// <summary>Hard-snap count (offset beyond the correction budget).</summary>
        public int RunawayCorrections { get; private set; }

        // Send-throttle cooldown in seconds; app settings may override it.
        private double _cooldownSeconds = DefaultCooldownSeconds;

        /// <summary>Update the send-throttle cooldown (seconds) from app settings; non-positive values ignored.</summary>
        public void SetCooldownMilliseconds(int milliseconds)
        {
            if (milliseconds > 0)
            {
                _cooldownSeconds = milliseconds / 1000.0;
            }
        }

        /// <summary>
        /// Player clicked a destination: commit a predicted move (the server recomputes the real route)
        /// and simulate movement from the latched truth.
        /// </summary>
        public void OnTap(double lat, double lon, double now)
        {
            // A tap before the first echo is dropped, because there is no simulated position to
            // walk from.
            if (!_hasSim)
            {
                // No truth latched yet, the owner must route through OnSelfSnapshot first.
                return;
            }

            _hasPrediction = true;
            _predictedLat = lat;
            _predictedLon = lon;
            // A seq of 0 means nothing has been sent for this prediction; OnAck and the snapshot
            // gate both key off it.
            _pendingSeq = 0L;
            _awaitingAck = false;
            _retries = 0;
            _sendWanted = true;
            _hasSimTarget = true;
            _simTargetLat = lat;
            _simTargetLon = lon;
        }

        /// <summary>Owner reports the send succeeded: remember the seq and start the ack clock.</summary>
        public void OnMoveSent(long seq, double now)
        {
            _pendingSeq = seq;
            _awaitingAck = true;
            _sentAt = now;
            _sendWanted = false;
            _nextSendAllowedAt = now + _cooldownSeconds;
        }

        /// <summary>Owner reports the send failed (offline/not connected): the prediction is ambiguous, blend to truth.</summary>
        public void OnMoveSendFailed()
        {
            if (_hasPrediction)
            {
                BlendCancelToTruth();
            }
        }

        /// <summary>
        /// Server acked the move seq. <paramref name="highestProcessedInput" /> is the
        /// echo envelope's <c>highest_processed_input_unique_id</c>, <c>outcome</c>
        /// is the allowlisted reason string ("accepted"/"cooldown"/"replayed"/anything else).
        /// </summary>
        public void OnAck(long highestProcessedInput, string outcome, double now)
        {
            // Acks are ignored unless a sent prediction is outstanding.
            if (string.IsNullOrEmpty(outcome) || !_hasPrediction || _pendingSeq == 0L)
            {
                return;
            }

            if (highestProcessedInput < _pendingSeq)
            {
                // Stale or out-of-order ack for an older seq, keep waiting for the right ack.
                return;
            }

            switch (outcome)
            {
                case "accepted":
                    // Optimistic commit: keep the live simulated walk, do not blend or clear.
                    _awaitingAck = false;
                    _retries = 0;
                    break;
                case "cooldown":
                    _awaitingAck = false;
                    // A cooldown reply spends a retry the same way an ack timeout does, so the two
                    // share the MaxRetries budget.
                    _retries++;
                    if (_retries > MaxRetries)
                    {
                        // Exhausted the bounded cooldown-retry budget, blend to truth.
                        BlendCancelToTruth();
                    }
                    else
                    {
                        _sendWanted = true;
                        _pendingSeq = 0L;

                        // Resend no earlier than one client cooldown from now.
                        _nextSendAllowedAt = Math.Max(_nextSendAllowedAt, now + _cooldownSeconds);
                    }
                    break;
                case "replayed":
                    // Already processed by the server: the ack is in, so the ack clock stops.
                    _awaitingAck = false;
                    break;
                default:
                    // Rejection reasons (stale_tile_claim, tile_claim_rejected, not_standing, already_at_destination,
                    // …) and the client's own pre-send throttle: blend back to the truth pose.
                    BlendCancelToTruth();
                    break;
            }
        }

        /// <summary>
        /// A committed snapshot arrived. Latches truth, and once echoes flow, keeps, retargets or eases the simulated
        /// walk depending on the optimistic commit and the server's move target.
        /// </summary>
        public void OnSelfSnapshot(double truthLat, double truthLon, bool hasEcho, long lastProcessedInput,
            bool hasMoveTarget, double targetLat, double targetLon)
        {
            // Truth latch updates every committed snapshot, prediction state below decides what to do with it.
            _truthLat = truthLat;
            _truthLon = truthLon;
            _hasTruth = true;

            if (!hasEcho)
            {
                // No echo yet: nothing to reconcile against.
                return;
            }

            // First echo, or the simulation is not yet running: latch truth and clear the offset.
            if (!_active || !_hasSim)
            {
                _active = true;
                _hasSim = true;
                _simLat = truthLat;
                _simLon = truthLon;
                _offsetLat = 0.0;
                _offsetLon = 0.0;
            }

            // A backwards echo means the sent seq can no longer be confirmed, so the same
            // prediction is sent again under a new seq.
            if (lastProcessedInput < _maxEchoLpi && _hasPrediction && _pendingSeq > 0L)
            {
                // The processed-input echo went backwards: re-arm the pending send.
                _sendWanted = true;
                _pendingSeq = 0L;
                _awaitingAck = false;
            }

            _maxEchoLpi = lastProcessedInput;

            // Wait until the processed input catches up to the committed seq.
            if (_hasPrediction && _pendingSeq != 0L && lastProcessedInput < _pendingSeq)
            {
                return;
            }

            // The prediction is not yet sent, or is being resent, so a snapshot must not cancel
            // it.
            if (_hasPrediction && _pendingSeq == 0L)
            {
                return;
            }

            if (_hasPrediction)
            {
                if (hasMoveTarget && TargetsMatch(targetLat, targetLon, _predictedLat, _predictedLon))
                {
                    // Same endpoint as the local optimistic commit: keep the simulated walk unchanged.
                    return;
                }

                if (hasMoveTarget)
                {
                    // Server wants a different endpoint than optimistic, absorb render difference into offset,
                    // then aim at the server target from truth.
                    ClearPrediction();
                    AdoptServerMotion(targetLat, targetLon);
                    return;
                }

                // No move target while optimistic: if truth already reached the predicted endpoint, the commit is done.
                if (GeoWalkMath.Meters(truthLat, truthLon, _predictedLat, _predictedLon) <= ArrivalEpsilonMeters)
                {
                    ClearPrediction();
                    return;
                }

                // Unexpected (no target and not arrived), smooth correction instead of holding.
                BlendCancelToTruth();
                return;
            }

            if (hasMoveTarget)
            {
                AdoptServerMotion(targetLat, targetLon);
                return;
            }

            // No optimistic commit and no move target, absorb render error into offset, close to truth.
            EaseToTruth();
        }

        /// <summary>Clear all simulation/prediction state and latch the provided truth (entity reset).</summary>
        public void Reset(double truthLat, double truthLon)
        {
            _truthLat = truthLat;
            _truthLon = truthLon;
            _hasTruth = true;
            // Before the first echo the simulation stays unlatched, so taps remain ignored.
            if (_active)
            {
                _hasSim = true;
                _simLat = truthLat;
                _simLon = truthLon;
            }

            _offsetLat = 0.0;
            _offsetLon = 0.0;
            ClearPrediction();
            _hasSimTarget = false;
            _sendWanted = false;
        }

        /// <summary>
        /// Align the simulation to exactly the position that was already drawn this frame — never step it
        /// backward. The difference between the drawn position and the simulated endpoint becomes the offset,
        /// which then decays.
        /// </summary>
        public void AlignRender(double renderLat, double renderLon)
        {
            if (!_hasSim)
            {
                return;
            }

            // The simulated point stays fixed and the offset absorbs the gap, so the render never
            // moves backward this frame.
            SetOffset(renderLat - _simLat, renderLon - _simLon);
        }

        /// <summary>
        /// Advance the simulated endpoint toward its target at <paramref name="speedMetersPerSecond" />, decay the
        /// offset with <see cref="OffsetDecayHalfLifeSeconds"/>, and return the rendered position. The pending-ack
        /// timeout runs here on every frame.
        /// </summary>
        public (double, double) Step(double deltaSeconds, double speedMetersPerSecond, double now)
        {
            if (_hasSimTarget)
            {
                // Clear the walk latch once the simulated endpoint reaches its target.
                if (GeoWalkMath.AdvanceWalk(ref _simLat, ref _simLon, _simTargetLat, _simTargetLon, speedMetersPerSecond, deltaSeconds))
                {
                    _hasSimTarget = false;
                }
            }

            // Decay factor is Exp(-dt * ln2 / halfLife): after OffsetDecayHalfLifeSeconds (0.15s) the
            // offset is at exactly half.
            if (_offsetLat != 0.0 || _offsetLon != 0.0)
            {
                const double ln2 = 0.69314718055994530942;
                var factor = Math.Exp(-deltaSeconds * ln2 / OffsetDecayHalfLifeSeconds);
                _offsetLat *= factor;
                _offsetLon *= factor;
                // Below 2 cm the offset is zeroed so decay ends exactly.
                if (Math.Abs(RenderErrorMeters()) < 0.02)
                {
                    _offsetLat = 0.0;
                    _offsetLon = 0.0;
                }
            }

            // The timeout runs on frame time; without Step calls no retry or blend happens.
            if (_hasPrediction && _awaitingAck && now - _sentAt > AckTimeoutSeconds)
            {
                // No ack by the timeout, eligible for resend while retries remain, else blend.
                _awaitingAck = false;
                _retries++;
                if (_retries > MaxRetries)
                {
                    BlendCancelToTruth();
                }
                else
                {
                    // Reset the stale seq AND force a resend: a timeout is a lost packet, with neither flag set
                    // PendingSend would wait forever on the same dead seq.
                    _sendWanted = true;
                    _pendingSeq = 0L;
                }
            }

            return (_simLat + _offsetLat, _simLon + _offsetLon);
        }

        /// <summary>
        /// The next move send request, or <see cref="SendRequestKind.None"/> when none is needed this frame:
        /// only while active, a send is wanted, a prediction exists and the
        /// cooldown has elapsed.
        /// </summary>
        public SendRequest PendingSend(double now)
        {
            // The cooldown is enforced here, not in OnTap, so a quick second tap waits until
            // _nextSendAllowedAt.
            if (!_active || !_sendWanted || !_hasPrediction || now < _nextSendAllowedAt)
            {
                return new SendRequest(SendRequestKind.None, 0.0, 0.0);
            }

            return new SendRequest(SendRequestKind.Send, _predictedLat, _predictedLon);
        }

        private void AdoptServerMotion(double targetLat, double targetLon)
        {
            // The offset takes the currently rendered point minus truth, so moving the simulation
            // to truth causes no visible jump.
            SetOffset(_simLat + _offsetLat - _truthLat, _simLon + _offsetLon - _truthLon);
            _simLat = _truthLat;
            _simLon = _truthLon;
            _hasSimTarget = true;
            _simTargetLat = targetLat;
            _simTargetLon = targetLon;
        }

        private void EaseToTruth()
        {
            SetOffset(_simLat + _offsetLat - _truthLat, _simLon + _offsetLon - _truthLon);
            _simLat = _truthLat;
            _simLon = _truthLon;
            _hasSimTarget = false;
        }

        private void BlendCancelToTruth()
        {
            ClearPrediction();
            if (!_hasTruth || !_hasSim)
            {
                return;
            }

            EaseToTruth();
        }

        private void ClearPrediction()
        {
            _hasPrediction = false;
            _pendingSeq = 0L;
            _awaitingAck = false;
            _sendWanted = false;
            _retries = 0;
        }

        private void SetOffset(double offsetLat, double offsetLon)
        {
            _offsetLat = offsetLat;
            _offsetLon = offsetLon;
            // Beyond the budget the offset is dropped, so the render jumps to the simulated point.
            if (Math.Abs(RenderErrorMeters()) > HardSnapOffsetMeters)
            {
                // Beyond the hard-snap distance the offset layer never runs,
                // state snaps to truth.
                RunawayCorrections++;
                _offsetLat = 0.0;
                _offsetLon = 0.0;
            }
        }

        private double RenderErrorMeters() =>
            GeoWalkMath.Meters(_simLat, _simLon, _simLat + _offsetLat, _simLon + _offsetLon);

        private static bool TargetsMatch(double aLat, double aLon, double bLat, double bLon) =>
            Math.Abs(aLat - bLat) <= TargetEpsilonDegrees && Math.Abs(aLon - bLon) <= TargetEpsilonDegrees;

        /// <summary>One requested send: its kind and target lat/lon.</summary>
        public readonly struct SendRequest
        {
            public SendRequest(SendRequestKind kind, double lat, double lon)
            {
                Kind = kind;
                Latitude = lat;
                Longitude = lon;
            }

            public SendRequestKind Kind { get; }
            public double Latitude { get; }
            public double Longitude { get; }
        }

        public enum SendRequestKind
        {
            None,
            Send,
        }
    }
}
