/*
 * The choices of the MithrixPreview setting: no preview, a line per Karma level under the banner's
 * warning, or a side panel under the objectives.
 */
namespace KarmaWarnings;

internal enum MithrixPreviewMode
{
    Off,
    Banner,
    Sidebar,
}
