/*
 * Turns a tile source's provider credits into two display forms: an expanded read-only list with
 * one entry per credit in input order, and a single compact label joining every credit's Label.
 * Both throw on a null list, and neither drops duplicates or empty labels.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Map
{
    public static class MapCreditPresentation
    {
        public static IReadOnlyList<MapAttribution> Expanded(
            IReadOnlyList<MapAttribution> providerAttributions)
        {
            if (providerAttributions == null)
            {
                throw new ArgumentNullException(nameof(providerAttributions));
            }
            // Copying into a fresh array keeps later changes to the caller's list out of the
            // returned wrapper.
            var copy = new MapAttribution[providerAttributions.Count];
            for (var i = 0; i < providerAttributions.Count; i++)
            {
                copy[i] = providerAttributions[i];
            }
            return Array.AsReadOnly(copy);
        }

        public static string CompactLabel(IReadOnlyList<MapAttribution> providerAttributions)
        {
            if (providerAttributions == null)
            {
                throw new ArgumentNullException(nameof(providerAttributions));
            }
            // An empty list yields an empty string; labels A and B give "A · B".
            var label = "";
            foreach (var attribution in providerAttributions)
            {
                if (label.Length > 0)
                {
                    label += " · ";
                }
                label += attribution.Label;
            }
            return label;
        }
    }
}
