/*
 * A detector returns true with a filled warning: its amount, text, priority and headline flag.
 */
namespace KarmaWarnings;

internal interface IWarningDetector
{
    bool TryGetWarning(WarningContext context, out KarmaWarning warning);
}

internal struct KarmaWarning
{
    public int Amount;
    public bool HideHeadline;
    public string Text;
    public int Priority;
}
