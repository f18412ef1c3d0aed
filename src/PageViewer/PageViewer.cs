/*
 * Declares the mouse-wheel feed and tap command enums, each starting at zero (NormalFeed, None) so
 * reordering members changes their numeric values.
 */
namespace PageViewer
{
    public enum WheelAssign
    {
        NormalFeed = 0,
        HairpinFeed,
        CenterFeed,
    }

    public enum TapCommands
    {
        None = 0,
        Menu,
        NextPage,
        PrevPage,
        LastPage,
        TopPage,
        NextDogEar,
        PrevDogEar,
        ShiftNext,
        ShiftPrev,
        NextBook,
        PrevBook,
        SmartZoom,
        NextHairpin,
        PrevHairpin,
        NextCenter,
        PrevCenter,
        CornerScroll,
        SkipNext,
        SkipPrev
    }
}
