/*
 * Gates every warning: TryGetKarma succeeds only while karma is enabled and below the maximum, and
 * AmountFor scales a base reward by the run's multiplier, capped at the room left.
 */
using RoR2;
using UnityEngine;

namespace KarmaWarnings
{
    // Whether karma can still rise in this run, and by how much a reward would raise it under
    // this run's karma multiplier.
    static class KarmaGate
    {
        public static bool TryGetKarma(out int karma)
        {
            karma = 0;
            KarmaManager manager = KarmaManager.instance;
            if (!manager || !manager.NetworkisKarmaEnabled)
            {
                return false;
            }
            karma = (int)manager.NetworkactualKarma;
            return karma < KarmaManager.maxKarma;
        }

        public static int AmountFor(int reward, int karma)
        {
            int multiplier = Run.instance ? Run.instance.ruleBook.karmaMultiplier : 1;
            // With reward 1, multiplier 2 and karma one below the maximum, the result is min(2, 1)
            // = 1.
            return Mathf.Min(reward * multiplier, KarmaManager.maxKarma - karma);
        }
    }
}
