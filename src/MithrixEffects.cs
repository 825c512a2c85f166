/*
 * Holds what each karma level changes about Mithrix and turns a range of levels into display text.
 * BannerText gives one line per level gained and summarizes long ranges; SidebarText gives a title
 * per level, with details for the first few. Levels is indexed by karma level, and both methods
 * cover the levels strictly above the starting karma up to the target, so going from 2 to 4
 * describes levels 3 and 4. Banner strings are cached per pair of levels, since they are requested
 * every frame.
 */
using System;
using System.Text;

namespace KarmaWarnings
{
    // What each karma level changes about Mithrix, as banner lines and sidebar entries.
    static class MithrixEffects
    {
        internal sealed class Level
        {
            public string Line;
            public string Title;
            public string[] Details;
        }

        /// <summary>
        /// The index is the karma level, 0 through 8. Slot 0 is never read, because both loops
        /// start one above the starting karma.
        /// </summary>
        public static readonly Level[] Levels =
        {
            null, // karma 0 changes nothing
            new Level { Line = "shields himself about every sixth of health lost",
                        Title = "Damage shell",
                        Details = new[] { "3.5 s shell at each sixth lost, max 5", "Hits on the shell deal 1 damage" } },
            new Level { Line = "+30% speed; leap bombs, gravity pull, dash spikes",
                        Title = "+30% speed",
                        Details = new[] { "Leap: shock wave bombs and a gravity well", "Dash leaves Lunar Ruin spikes",
                                          "Phase 2: the throne gives monsters items" } },
            new Level { Line = "hammer and needle attacks leave Lunar Ruin spikes",
                        Title = "Lunar Ruin spikes",
                        Details = new[] { "Hammer attacks add spikes and waves", "Needles leave spikes",
                                          "Phase 2: dying monsters erupt in fire" } },
            new Level { Line = "landings call a meteor storm",
                        Title = "Meteor storm",
                        Details = new[] { "Leap landings call meteors", "Dash: 5 s knockback immunity",
                                          "Phase 4: orbs spiral spike trails" } },
            new Level { Line = "summons Karmic Spires that slow and shoot you",
                        Title = "Karmic Spires",
                        Details = new[] { "Up to 6 spires in phases 1 and 3", "They slow nearby players and shoot",
                                          "Phase 2: the throne blasts a player" } },
            new Level { Line = "halved cooldowns, elite monsters, new phase 4 attacks",
                        Title = "Halved cooldowns",
                        Details = new[] { "Dash fires a homing bomb", "Phase 3: monsters get an elite aspect",
                                          "Phase 4 under 50%: mortars, golems, wisps" } },
            new Level { Line = "+1% damage, nothing new", Title = "Damage only", Details = Array.Empty<string>() },
            new Level { Line = "+50% max health",
                        Title = "+50% max health",
                        Details = new[] { "New sky and spawn lines" } },
        };

        /// <summary>
        /// The banner shortens ranges longer than this, and the sidebar shows details only for this
        /// many levels above the start.
        /// </summary>
        private const int MaxDetailedLevels = 3;

        /// <summary>
        /// Holds the built banner text for each from/to pair, sized to the clamped level range; a
        /// null entry means it has not been built yet.
        /// </summary>
        private static readonly string[,] bannerTexts = new string[Levels.Length, Levels.Length];

        public static string BannerText(int fromKarma, int toKarma)
        {
            fromKarma = Clamp(fromKarma);
            toKarma = Clamp(toKarma);
            string text = bannerTexts[fromKarma, toKarma];
            // Each pair is built once on first request and reused after that.
            return text ?? (bannerTexts[fromKarma, toKarma] = BuildBannerText(fromKarma, toKarma));
        }

        private static string BuildBannerText(int fromKarma, int toKarma)
        {
            StringBuilder sb = new StringBuilder();
            int to = Clamp(toKarma);
            // Summarizes when more than three levels are gained. From 0 to 8, it writes lines for
            // levels 1 and 2, then at level 3 the single line "Karma 3–8: 6 more levels of
            // changes" (8 − 3 + 1 = 6). From 2 to 5 is exactly three levels, so all three lines
            // are written.
            bool summarize = to - fromKarma > MaxDetailedLevels;
            // When to is not above fromKarma, the loop does not run and the result is empty.
            for (int level = fromKarma + 1; level <= to; level++)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                if (summarize && level - fromKarma == MaxDetailedLevels)
                {
                    sb.Append($"Mithrix at Karma {level}–{to}: {to - level + 1} more levels of changes");
                    break;
                }
                sb.Append($"Mithrix at Karma {level}: {Levels[level].Line}");
            }
            return sb.ToString();
        }

        public static string SidebarText(int fromKarma, int toKarma, string accentColor)
        {
            StringBuilder sb = new StringBuilder();
            for (int level = fromKarma + 1, to = Clamp(toKarma); level <= to; level++)
            {
                Level entry = Levels[level];
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                // accentColor is inserted as given into TextMeshPro rich-text color tags.
                sb.Append($"<color={accentColor}>{level}:</color> {entry.Title}");
                // From 1 to 6, all five titles appear, but only levels 2, 3 and 4 get details.
                if (level - fromKarma <= MaxDetailedLevels)
                {
                    foreach (string detail in entry.Details)
                    {
                        sb.Append($"\n<color={accentColor}>•</color><indent=1em>{detail}</indent>");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps a level inside Levels: 12 becomes 8 and -1 becomes 0.
        /// </summary>
        private static int Clamp(int karma) => Math.Max(Math.Min(karma, Levels.Length - 1), 0);
    }
}
