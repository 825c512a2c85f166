using RoR2;
using UnityEngine;

namespace KarmaWarnings.V2;

/// <summary>
/// Reads the run's karma while karma is enabled and caps an award at the room left below the
/// maximum.
/// </summary>
internal static class KarmaGate
{
    public static bool TryGetKarma(out int karma)
    {
        karma = 0;
        var manager = KarmaManager.instance;
        if (!manager || !manager.NetworkisKarmaEnabled) return false;
        karma = (int)manager.NetworkactualKarma;
        return karma < KarmaManager.maxKarma;
    }

    public static int AmountFor(int reward, int karma)
    {
        int multiplier = Run.instance ? Run.instance.ruleBook.karmaMultiplier : 1;
        return Mathf.Min(reward * multiplier, KarmaManager.maxKarma - karma);
    }
}
