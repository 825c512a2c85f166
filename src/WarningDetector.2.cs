using RoR2;
using UnityEngine;

namespace KarmaWarnings.V2;

internal interface IWarningDetector
{
    bool TryGetWarning(WarningContext context, out KarmaWarning warning);
}

// When more than one detector has a warning, the higher priority is shown.

internal static class WarningPriority
{
    public const int Stage = 100;
    public const int Interaction = 90;
    public const int Combat = 80;
    public const int Item = 60;
    public const int Loop = 20;
    public const int Debug = 0;
}
