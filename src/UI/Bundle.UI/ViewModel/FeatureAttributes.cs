/*
 * Bit flags for a feature's attributes that combine with OR; FavorLocal, being zero, means no bit
 * is set.
 */
using System;

namespace Bundle.UI
{
    [Flags]
    public enum FeatureAttributes
    {
        FavorLocal = 0x0,
        FavorSource = 0x1,
        FollowParent = 0x2,
        FavorAdvertise = 0x4,
        DisallowAdvertise = 0x8,
        UIDisallowAbsent = 0x10,
        NoUnsupportedAdvertise = 0x20
    }
}
