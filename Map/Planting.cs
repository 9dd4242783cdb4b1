using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Plant rule: a claimed item may be planted only at least the clearance
    /// away from anything already there — trees/resources, buildings,
    /// creatures and other obstacles supplied by the caller. Also derives
    /// planted node ids and growth progress.
    /// </summary>
    public static class Planting
    {
        public const double DefaultClearanceMeters = 20.0;

        public enum Obstacle { Node, Building, Creature, Other }

        /// <summary>One obstacle, decoupled from wire/gameplay types (no reference to Gameplay).</summary>
        public readonly struct Nearby
        {
            public Nearby(double latitude, double longitude, Obstacle kind)
            {
                Latitude = latitude;
                Longitude = longitude;
                Kind = kind;
            }

            public double Latitude { get; }
            public double Longitude { get; }
            public Obstacle Kind { get; }
        }

        /// <summary>The message to show when the spot is blocked, or null when it is clear.</summary>
        public static string Blocker(IEnumerable<Nearby> things, double latitude, double longitude, double clearanceMeters)
        {
            // A non-positive clearance falls back to 20 m.
            double clear = clearanceMeters > 0 ? clearanceMeters : DefaultClearanceMeters;
            foreach (var thing in things)
            {
                // The first obstacle inside the clearance decides the message, so the order of the
                // input picks which one is reported.
                if (GeoWalkMath.Meters(latitude, longitude, thing.Latitude, thing.Longitude) < clear)
                {
                    switch (thing.Kind)
                    {
                        case Obstacle.Node: return "Too close to another tree or resource.";
                        case Obstacle.Building: return "Too close to a building.";
                        case Obstacle.Creature: return "Too close to a creature.";
                        default: return "Too close to something else.";
                    }
                }
            }
            return null;
        }

        /// <summary>Deterministic node id for a planting interaction (GUID of the hashed interaction id).</summary>
        public static string NodeIdFor(string interactionId)
        {
            using (var md5 = MD5.Create())
            {
                // MD5 gives exactly 16 bytes, as the Guid constructor needs; the "plant:" prefix
                // and UTF-8 make the same interaction id map to the same node id on every client.
                var guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("plant:" + interactionId)));
                return guid.ToString();
            }
        }

        /// <summary>Growth progress in [0, 1]; complete when no grow time is set or it has passed.</summary>
        public static double Progress(long plantedAtUnixMs, long growsAtUnixMs, long nowUnixMs)
        {
            // A missing grow time, or one already reached, counts as fully grown, before the
            // planted time is checked.
            if (growsAtUnixMs <= 0 || nowUnixMs >= growsAtUnixMs)
            {
                return 1.0;
            }
            long span = growsAtUnixMs - plantedAtUnixMs;
            if (plantedAtUnixMs <= 0 || span <= 0)
            {
                // Without a valid planted time or a positive span, progress stays at 0 until the
                // grow time.
                return 0.0;
            }
            return Math.Max(0.0, Math.Min(1.0, (double)(nowUnixMs - plantedAtUnixMs) / span));
        }

        /// <summary>Short remaining-time label for a growing plant.</summary>
        public static string TimeLeftText(long growsAtUnixMs, long nowUnixMs)
        {
            // Integer division rounds down, so anything under one second left shows "Ready any
            // moment".
            long secondsLeft = (growsAtUnixMs - nowUnixMs) / 1000;
            if (secondsLeft <= 0)
            {
                return "Ready any moment";
            }
            long hours = secondsLeft / 3600;
            long minutes = secondsLeft % 3600 / 60;
            if (hours > 0)
            {
                return "Grows in " + hours + "h " + minutes + "m";
            }
            if (minutes > 0)
            {
                return "Grows in " + minutes + "m";
            }
            return "Grows in " + secondsLeft + "s";
        }
    }
}
