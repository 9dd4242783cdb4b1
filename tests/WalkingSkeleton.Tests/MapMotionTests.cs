/*
 * Tests the map's motion smoothing one class at a time. MotionBuffer samples, leads and coasts a
 * time-ordered track. RemoteMotionPredictor draws a remote entity from such a buffer plus
 * snapshots that carry a walk destination and an optional live target. SelfMotionReconciler runs
 * the local player's tap, send, ack and snapshot loop. CompanionFollowMirror, SnapshotPlayback and
 * MotionTraceBuffer cover companion following, the trailing draw clock and a bounded recording.
 * Distances are built with Geo.North so expected metres read directly, and GeoWalkMath.Meters
 * measures results back.
 */
using System;
using WalkingSkeleton.Map;
using Xunit;

namespace WalkingSkeleton.Tests
{
    static class Geo
    {
        // Degrees of latitude for a distance north, on MotionBuffer's flat 111320 m per degree.
        public static double North(double meters) => meters / 111320.0;
    }

    public class MotionBufferTests
    {
        // A buffer holding one segment from the origin at 0 ms to a point the given meters north.
        static MotionBuffer Segment(long newestMs, double meters)
        {
            var buffer = new MotionBuffer();
            buffer.Add(0, 0.0, 0.0, 1000);
            buffer.Add(newestMs, Geo.North(meters), 0.0, 1000);
            return buffer;
        }

        [Fact]
        public void InterpolatesHoldsAndKeepsTimeOrder()
        {
            var buffer = new MotionBuffer();
            buffer.Add(1000, 0.0, 0.0, 1000);
            buffer.Add(2000, 0.001, 0.002, 1000);
            // The 1500 ms sample is older than the newest one at 2000 and is dropped, so 1500
            // interpolates halfway between the kept samples.
            buffer.Add(1500, 5.0, 5.0, 1000);
            Assert.Equal(2, buffer.Count);
            Assert.True(buffer.TrySample(1500, out var lat, out var lon));
            Assert.Equal(0.0005, lat, 12);
            Assert.Equal(0.001, lon, 12);
            // Outside the samples TrySample holds the first or newest point, with no
            // extrapolation.
            buffer.TrySample(500, out lat, out _);
            Assert.Equal(0.0, lat);
            buffer.TrySample(9000, out lat, out _);
            Assert.Equal(0.001, lat);

            buffer.Add(2000, 0.0011, 0.002, 1000);
            Assert.Equal(2, buffer.Count);
            // A point a whole degree away, added with a fourth argument of 100, leaves one sample,
            // so the buffer restarts instead of spanning the jump.
            buffer.Add(3000, 1.0, 0.0, 100);
            Assert.Equal(1, buffer.Count);
            Assert.False(new MotionBuffer().TrySample(0, out _, out _));
        }

        [Fact]
        public void LeadIsBoundedByTimeAndDistance()
        {
            // The segment covers 4 m in 500 ms, or 8 m/s; a 400 ms lead, and 500 ms past the
            // newest with a 100 ms lead, both end 2 m past the newest point, 250 ms of travel.
            var buffer = Segment(500, 4);
            buffer.TrySampleLead(500, 400, out var lat, out _);
            Assert.Equal(Geo.North(6), lat, 12);
            buffer.TrySampleLead(1000, 100, out lat, out _);
            Assert.Equal(Geo.North(6), lat, 12);

            // At 200 m/s a 250 ms lead would be 50 m, yet the result stops 20 m past the newest
            // point.
            var fast = Segment(500, 100);
            fast.TrySampleLead(500, 250, out lat, out _);
            Assert.Equal(Geo.North(120), lat, 12);

            // The same 4 m spread over 1500 ms gives no lead; the sample is the newest point
            // itself.
            var stale = Segment(1500, 4);
            stale.TrySampleLead(1500, 250, out lat, out _);
            Assert.Equal(Geo.North(4), lat, 12);
        }

        [Fact]
        public void CoastEasesOutAndTeleportThresholdScalesWithPace()
        {
            // At 8 m/s coasting adds 2 m 250 ms past the newest sample but only 6 m a full second
            // past it, and it stops growing there: 5000 ms matches 1500 ms.
            var buffer = Segment(500, 4);
            buffer.TrySampleCoast(750, out var lat, out _);
            Assert.Equal(Geo.North(6), lat, 12);
            buffer.TrySampleCoast(1500, out lat, out _);
            Assert.Equal(Geo.North(10), lat, 12);
            buffer.TrySampleCoast(5000, out var capped, out _);
            Assert.Equal(lat, capped, 12);
            var fast = Segment(500, 100);
            fast.TrySampleCoast(1500, out lat, out _);
            Assert.Equal(Geo.North(130), lat, 12);

            // The threshold never falls below the first argument, and a NaN third argument leaves
            // it at exactly the first argument.
            Assert.Equal(300.0, MotionBuffer.TeleportThresholdMeters(100, 0, 2));
            Assert.Equal(500.0, MotionBuffer.TeleportThresholdMeters(500, 0, 2));
            Assert.Equal(15.0, MotionBuffer.TeleportThresholdMeters(10, 3, 2));
            Assert.Equal(100.0, MotionBuffer.TeleportThresholdMeters(100, 3, double.NaN));
        }
    }

    public class RemoteMotionPredictorTests
    {
        /// <summary>
        /// Two samples at the origin a second apart describe a standing entity, so any movement
        /// here comes from the snapshot's destination.
        /// </summary>
        static MotionBuffer Track()
        {
            var track = new MotionBuffer();
            track.Add(0, 0.0, 0.0, 1000);
            track.Add(1000, 0.0, 0.0, 1000);
            return track;
        }

        [Fact]
        public void WalksTowardTheDestinationPastTheNewestSample()
        {
            var predictor = new RemoteMotionPredictor(Track());
            predictor.OnSnapshot(1000, 0.0, 0.0, true, true, Geo.North(10), 0.0, 2.0, 100);
            Assert.True(predictor.TrySample(500, false, 0.0, out var lat, out var lon));
            Assert.False(predictor.IsPredicting);
            Assert.Equal(0.0, lat);
            // One second past the newest sample the predictor starts walking: 2 m toward the
            // destination, 10 m north, at the 2.0 speed.
            Assert.True(predictor.TrySample(2000, false, 0.0, out lat, out lon));
            Assert.True(predictor.IsPredicting);
            Assert.Equal(2.0, GeoWalkMath.Meters(0, 0, lat, lon), 6);
            Assert.True(lat > 0);
            // 2.75 s ahead is halfway through the ease: 2.5 + 0.5 * (0.5 - 0.5 * 0.5 / 2) = 2.6875 s.
            predictor.TrySample(3750, false, 0.0, out lat, out lon);
            Assert.Equal(5.375, GeoWalkMath.Meters(0, 0, lat, lon), 6);
            // Four seconds ahead eases down to 2.75 s of walking.
            predictor.TrySample(5000, false, 0.0, out lat, out lon);
            Assert.Equal(5.5, GeoWalkMath.Meters(0, 0, lat, lon), 6);
            Assert.False(new RemoteMotionPredictor(new MotionBuffer()).TrySample(0, false, 0, out _, out _));
        }

        [Fact]
        public void AMovingTargetWalkOvershootsTheDestinationForAtMostOneAndAHalfSeconds()
        {
            var predictor = new RemoteMotionPredictor(Track());
            predictor.OnSnapshot(1000, 0.0, 0.0, true, true, Geo.North(2), 0.0, 2.0, 100, true);
            var toDestination = GeoWalkMath.Meters(0, 0, Geo.North(2), 0);
            // The destination is reached in about 1 s; the rest of the look-ahead walks on past it.
            predictor.TrySample(2500, false, 0.0, out var lat, out var lon);
            // 1.5 s ahead gives 3 m along the same line, straight through the 2 m destination and
            // beyond.
            Assert.Equal(3.0, GeoWalkMath.Meters(0, 0, lat, lon), 6);
            Assert.Equal(0.0, lon);
            // 2.75 eased seconds leave 1.75 s past the destination, capped at 1.5 s, so 3 m beyond it.
            predictor.TrySample(4000, false, 0.0, out lat, out lon);
            Assert.Equal(toDestination + 3.0, GeoWalkMath.Meters(0, 0, lat, lon), 6);
        }

        [Fact]
        public void LiveTargetFromTheCapturedFrameShiftsTheDestination()
        {
            var frame = new RemoteTargetFrame();
            var predictor = new RemoteMotionPredictor(Track()) { TargetSource = frame };
            predictor.OnSnapshot(1000, 0.0, 0.0, true, true, Geo.North(10), 0.0, 100.0, 100, true, "wolf");
            Assert.True(predictor.IsTrackingTarget);

            frame.BeginCapture();
            frame.Add("wolf", Geo.North(12), 0.0);
            frame.Seal();
            // With a speed of 100 the walk reaches the destination and stops there, not at the
            // wolf drawn 2 m further north.
            predictor.TrySample(2000, false, 0.0, out var lat, out var lon);
            Assert.Equal(Geo.North(10), lat, 9);
            Assert.Equal(0.0, lon, 9);

            GeoWalkMath.ApplyLocalOffset(Geo.North(12), 0.0, 5.0, 0.0, out var movedLat, out var movedLon);
            frame.BeginCapture();
            frame.Add("wolf", movedLat, movedLon);
            frame.Seal();
            // The wolf moved 5 m east between captures, so the destination shifts by the same 5 m
            // and the sample lands 5 m east of it.
            predictor.TrySample(2100, false, 0.0, out lat, out lon);
            GeoWalkMath.LocalOffsetMeters(Geo.North(10), 0.0, lat, lon, out var east, out var north);
            Assert.Equal(5.0, east, 3);
            Assert.Equal(0.0, north, 3);
        }

        [Fact]
        public void CapturedFrameRefusesAddAfterSealAndForgetsOldIds()
        {
            var frame = new RemoteTargetFrame();
            frame.BeginCapture();
            frame.Add("a", 1.0, 2.0);
            frame.Seal();
            Assert.Throws<InvalidOperationException>(() => frame.Add("b", 0, 0));
            Assert.True(frame.TryDrawn("a", out var lat, out var lon));
            Assert.Equal((1.0, 2.0), (lat, lon));
            // BeginCapture forgets every earlier id, and a null id is never found.
            frame.BeginCapture();
            Assert.False(frame.TryDrawn("a", out _, out _));
            Assert.False(frame.TryDrawn(null, out _, out _));
        }

        [Fact]
        public void ANewSnapshotFoldsTheOldDrawnPointIntoADecayingOffset()
        {
            var predictor = new RemoteMotionPredictor(Track());
            predictor.OnSnapshot(1000, 0.0, 0.0, true, true, Geo.North(10), 0.0, 2.0, 100);
            predictor.TrySample(2000, false, 0.0, out var drawnLat, out _);

            // A snapshot older than the newest one seen is ignored, so the destination stays.
            predictor.OnSnapshot(900, 0.0, 0.0, false, false, 0, 0, 0, 100);
            Assert.True(predictor.HasDestination);
            predictor.OnSnapshot(1000, 0.0, 0.0, false, false, 0, 0, 0, 100);
            // Dropping the destination would pull the sample back to the origin, but the old drawn
            // point is kept as an offset, so the drawn point does not jump.
            predictor.TrySample(2000, false, 0.0, out var lat, out _);
            Assert.Equal(drawnLat, lat, 12);
            // The offset is reported once, as a 2 m correction that did not snap; a second call
            // finds nothing.
            Assert.True(predictor.TakeCorrection(out var meters, out var snapped));
            Assert.Equal(2.0, meters, 2);
            Assert.False(snapped);
            Assert.False(predictor.TakeCorrection(out _, out _));
            // A third argument of 0.15 halves the offset.
            predictor.TrySample(2000, false, 0.15, out lat, out _);
            Assert.Equal(drawnLat / 2, lat, 12);

            // After a snapshot a whole degree away the offset no longer applies, and the sample is
            // the buffer's origin point.
            predictor.OnSnapshot(1100, 1.0, 0.0, false, false, 0, 0, 0, 100);
            predictor.TrySample(2000, false, 0.0, out lat, out _);
            Assert.Equal(0.0, lat);
        }
    }

    public class SelfMotionReconcilerTests
    {
        static readonly double Target = Geo.North(10);

        static SelfMotionReconciler Walking(double now = 0)
        {
            var self = new SelfMotionReconciler();
            self.OnSelfSnapshot(0, 0, true, 0, false, 0, 0);
            self.OnTap(Target, 0, now);
            return self;
        }

        [Fact]
        public void TapSendAckAndSnapshotsWalkToTheTarget()
        {
            var early = new SelfMotionReconciler();
            early.OnTap(Target, 0, 0);
            // A tap before any self snapshot produces nothing to send.
            Assert.Equal(SelfMotionReconciler.SendRequestKind.None, early.PendingSend(0).Kind);

            var self = Walking();
            var send = self.PendingSend(0);
            Assert.Equal(SelfMotionReconciler.SendRequestKind.Send, send.Kind);
            Assert.Equal(Target, send.Latitude);
            self.OnMoveSent(5, 0);
            Assert.Equal(SelfMotionReconciler.SendRequestKind.None, self.PendingSend(1).Kind);
            // The local walk starts before the ack: one second at 2 m/s draws 2 m.
            var (lat, lon) = self.Step(1.0, 2.0, 1.0);
            Assert.Equal(2.0, GeoWalkMath.Meters(0, 0, lat, lon), 6);
            self.OnAck(5, "accepted", 1.0);
            // Truth puts the player at 1.5 m, behind the drawn 2 m, yet the next second draws on
            // from 2 m to 4 m instead of jumping back.
            self.OnSelfSnapshot(Geo.North(1.5), 0, true, 5, true, Target, 0);
            (lat, _) = self.Step(1.0, 2.0, 5.0);
            Assert.Equal(4.0, GeoWalkMath.Meters(0, 0, lat, 0), 6);
            Assert.True(self.IsWalkingRender);
            (lat, _) = self.Step(5.0, 2.0, 10.0);
            // Five more seconds would overshoot the remaining 6 m, so the walk stops exactly on
            // the target.
            Assert.Equal(Target, lat);
            Assert.False(self.IsWalkingRender);
            self.OnSelfSnapshot(Target, 0, true, 5, false, 0, 0);
            Assert.Equal(SelfMotionReconciler.SendRequestKind.None, self.PendingSend(20).Kind);
            Assert.Equal(0, self.RunawayCorrections);
        }

        [Fact]
        public void ARenderErrorBeyondFortyMetersSnapsToTruth()
        {
            var self = new SelfMotionReconciler();
            self.OnSelfSnapshot(0, 0, true, 0, false, 0, 0);
            self.OnSelfSnapshot(Geo.North(41), 0, true, 0, false, 0, 0);
            var (lat, _) = self.Step(0.0, 2.0, 0.0);
            // A 41 m jump in truth is drawn at once instead of being blended, and it counts as one
            // runaway correction.
            Assert.Equal(Geo.North(41), lat);
            Assert.Equal(1, self.RunawayCorrections);
        }

        [Fact]
        public void AckOutcomes()
        {
            var stale = Walking();
            stale.OnMoveSent(5, 0);
            // An ack for an older sequence than the one sent is ignored, and a replayed ack keeps
            // the walk going.
            stale.OnAck(4, "rejected", 0.1);
            stale.OnAck(5, "replayed", 0.1);
            stale.Step(1.0, 2.0, 1.0);
            Assert.True(stale.IsWalkingRender);

            var rejected = Walking();
            rejected.OnMoveSent(5, 0);
            rejected.Step(1.0, 2.0, 1.0);
            // not_standing ends the walk, and the drawn 2 m blends halfway back to the origin over
            // 0.15 s, giving 1 m.
            rejected.OnAck(5, "not_standing", 1.0);
            Assert.False(rejected.IsWalkingRender);
            var (lat, _) = rejected.Step(0.15, 2.0, 1.15);
            Assert.Equal(1.0, GeoWalkMath.Meters(0, 0, lat, 0), 6);

            var cooled = Walking();
            var now = 0.0;
            for (var attempt = 0; attempt < 3; attempt++)
            {
                cooled.OnMoveSent(5 + attempt, now);
                cooled.OnAck(5 + attempt, "cooldown", now);
                // After a cooldown ack the resend waits: nothing is offered 0.2 s later, and the
                // tap is sent again 0.25 s later.
                Assert.Equal(SelfMotionReconciler.SendRequestKind.None, cooled.PendingSend(now + 0.2).Kind);
                now += 0.25;
                Assert.Equal(SelfMotionReconciler.SendRequestKind.Send, cooled.PendingSend(now).Kind);
            }
            cooled.OnMoveSent(9, now);
            cooled.OnAck(9, "cooldown", now);
            // A fourth cooldown in a row gives up: nothing is offered even a second later, and the
            // walk stops.
            Assert.Equal(SelfMotionReconciler.SendRequestKind.None, cooled.PendingSend(now + 1).Kind);
            Assert.False(cooled.IsWalkingRender);
        }

        [Fact]
        public void AckTimeoutRetriesThreeTimesThenBlendsToTruth()
        {
            var self = Walking();
            var now = 0.0;
            for (var attempt = 0; attempt < 3; attempt++)
            {
                self.OnMoveSent(5 + attempt, now);
                // An unacked send is retried only after the wait: nothing at 2.0 s, a resend at
                // 2.1 s; a fourth timeout below ends the walk.
                self.Step(0.0, 2.0, now + 2.0);
                Assert.Equal(SelfMotionReconciler.SendRequestKind.None, self.PendingSend(now + 2.0).Kind);
                now += 2.1;
                self.Step(0.0, 2.0, now);
                Assert.Equal(SelfMotionReconciler.SendRequestKind.Send, self.PendingSend(now).Kind);
            }
            self.OnMoveSent(9, now);
            self.Step(0.0, 2.0, now + 2.1);
            Assert.Equal(SelfMotionReconciler.SendRequestKind.None, self.PendingSend(now + 3).Kind);
            Assert.False(self.IsWalkingRender);
        }

        [Fact]
        public void ADifferentServerTargetIsAdoptedFromTruth()
        {
            var self = Walking();
            self.OnMoveSent(5, 0);
            self.Step(1.0, 2.0, 1.0);
            var east = Geo.North(10);
            // Truth says the server is walking to a point 10 m east, not to the tapped target, and
            // the reconciler adopts it, reaching it exactly with nothing to resend.
            self.OnSelfSnapshot(0, 0, true, 5, true, 0, east);
            Assert.True(self.IsWalkingRender);
            var (lat, lon) = self.Step(10.0, 2.0, 11.0);
            Assert.Equal(0.0, lat, 12);
            Assert.Equal(east, lon, 12);
            Assert.Equal(SelfMotionReconciler.SendRequestKind.None, self.PendingSend(12).Kind);
        }
    }

    public class CompanionFollowMirrorTests
    {
        [Fact]
        public void FollowWalksTowardTheRingSlot()
        {
            var mirror = new CompanionFollowMirror();
            mirror.OnSnapshot(Geo.North(20), 0, 0, 0, 0, 0, true, true, 10, 0, 5, 100);
            var (lat, lon, following) = mirror.Step(0.0, 0, 0, 0, 0, false);
            Assert.True(following);
            Assert.True(mirror.IsFollowing);
            Assert.Equal(Geo.North(20), lat, 12);
            (lat, lon, _) = mirror.Step(1.0, 0, 0, 0, 0, false);
            // One second of following brings the companion from 20 m to 15 m from the origin.
            Assert.Equal(15.0, GeoWalkMath.Meters(0, 0, lat, lon), 1);
        }

        [Fact]
        public void EntryAndExitGlideFromThePlaybackPointAndBigGapsSnap()
        {
            var mirror = new CompanionFollowMirror();
            mirror.OnSnapshot(Geo.North(20), 0, 0, 0, 0, 0, true, true, 0, 0, 0, 100);
            // Given a playback point, the step starts from it (24 m) rather than from the
            // snapshot's 20 m.
            var (lat, _, _) = mirror.Step(0.0, 0, 0, Geo.North(24), 0, true);
            Assert.Equal(Geo.North(24), lat, 12);

            // Turning following off ends IsFollowing at the next step, but the returned flag stays
            // true while the companion glides.
            mirror.OnSnapshot(Geo.North(20), 0, 0, 0, 0, 0, true, false, 0, 0, 0, 100);
            Assert.True(mirror.IsFollowing);
            bool following;
            (lat, _, following) = mirror.Step(0.15, 0, 0, Geo.North(30), 0, true);
            Assert.False(mirror.IsFollowing);
            Assert.True(following);
            // Over 0.15 s the glide covers half the gap from the drawn 24 m to the 30 m playback
            // point, landing at 27 m.
            Assert.Equal(Geo.North(27), lat, 9);
            (lat, _, following) = mirror.Step(5.0, 0, 0, Geo.North(30), 0, true);
            Assert.False(following);
            // Five seconds later the glide has finished on the playback point and reports false.
            Assert.Equal(Geo.North(30), lat);

            mirror.OnSnapshot(Geo.North(20), 0, 0, 0, 0, 0, true, true, 0, 0, 0, 100);
            (lat, _, _) = mirror.Step(0.0, 0, 0, Geo.North(80), 0, true);
            Assert.Equal(1, mirror.RunawayCorrections);
            // The 60 m gap between the 80 m playback point and the snapshot's 20 m is not glided:
            // the companion snaps to 20 m and one runaway is counted.
            Assert.Equal(Geo.North(20), lat, 12);
        }
    }

    public class SnapshotPlaybackTests
    {
        [Fact]
        public void DrawTimeTrailsByTheDelayAndCatchesUp()
        {
            var playback = new SnapshotPlayback();
            Assert.Equal(392.5, playback.DelayMs);
            playback.OnSnapshot(10000, 0);
            // The draw time is the newest server time minus the delay: 10000 - 392.5 = 9607.5.
            Assert.Equal(9607.5, playback.Advance(0.016, 0));
            playback.OnSnapshot(10250, 250);
            playback.OnSnapshot(10100, 260);
            Assert.Equal(10250, playback.NewestServerMs);
            // At local 350 the target is 10250 + (350 - 250) - 392.5 = 9957.5, 350 ms ahead of
            // 9607.5; that lag runs the clock at 1.5 times, so 0.1 s advances 150 ms, to 9757.5.
            Assert.Equal(9757.5, playback.Advance(0.1, 350));
            Assert.Equal(1.5, playback.LastRate);
            Assert.Equal(350.0, playback.LastErrorMs);
        }

        [Fact]
        public void HardSnapStallAndDelayClamp()
        {
            var playback = new SnapshotPlayback();
            playback.OnSnapshot(10000, 0);
            playback.Advance(0.0, 0);
            playback.OnSnapshot(20000, 400);
            // A 10000 ms jump snaps instead of speeding up: the draw time goes straight to 20000 +
            // (500 - 400) - 392.5 = 19707.5 at a rate of 1.
            Assert.Equal(19707.5, playback.Advance(0.1, 500));
            Assert.Equal(1.0, playback.LastRate);
            Assert.False(playback.IsStalled);
            // 600 ms without a snapshot counts as a stall, where 100 ms did not.
            playback.Advance(0.1, 1000);
            Assert.True(playback.IsStalled);

            var fast = new SnapshotPlayback();
            for (var i = 1; i <= 10; i++) fast.OnSnapshot(1000 + i * 100, i * 100);
            // Steady arrivals 100 ms apart bring the delay down to 280 ms.
            Assert.Equal(280.0, fast.DelayMs);
        }
    }

    public class MotionTraceBufferTests
    {
        static MotionTraceSample At(long localMs) => new MotionTraceSample { localMs = localMs, entityId = "e" };

        [Fact]
        public void RecordsInsideTheWindowAndStopsAfterIt()
        {
            var trace = new MotionTraceBuffer();
            Assert.False(trace.TryAdd(At(0)));
            // Nothing records before Start; Start(1000) opens a window from 1000 to 31000 ms, both
            // ends included.
            trace.Start(1000);
            Assert.False(trace.TryAdd(At(999)));
            Assert.True(trace.TryAdd(At(1000)));
            Assert.True(trace.TryAdd(At(31000)));
            // A sample past the window ends the recording, so even an in-window 2000 is refused
            // afterward.
            Assert.False(trace.TryAdd(At(31001)));
            Assert.False(trace.TryAdd(At(2000)));
            Assert.False(trace.Truncated);
            var copy = trace.StopAndCopy();
            Assert.Equal(new long[] { 1000, 31000 }, Array.ConvertAll(copy, s => s.localMs));
        }

        [Fact]
        public void FullCapacityTruncates()
        {
            var trace = new MotionTraceBuffer();
            trace.Start(0);
            // Filling to Capacity succeeds; one more sample is refused and marks the trace
            // Truncated.
            for (var i = 0; i < MotionTraceBuffer.Capacity; i++) Assert.True(trace.TryAdd(At(1)));
            Assert.False(trace.TryAdd(At(2)));
            Assert.True(trace.Truncated);
            Assert.Equal(MotionTraceBuffer.Capacity, trace.StopAndCopy().Length);
            trace.Start(0);
            Assert.False(trace.Truncated);
            Assert.Empty(trace.StopAndCopy());
        }
    }
}
