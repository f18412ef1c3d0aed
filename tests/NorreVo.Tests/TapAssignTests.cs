/*
 * Checks which TapCommands TapAssign.GetCommand picks for points on an 800 by 600 area, given x,
 * y, width, height and a double-tap flag.
 */
using PageViewer;
using Xunit;

namespace NorreVo.Tests
{
    public class TapAssignTests
    {
        [Fact]
        public void CornersSidesAndDoubleTap()
        {
            var tap = new TapAssign();
            Assert.Equal(TapCommands.NextPage, tap.GetCommand(10, 590, 800, 600, false));
            Assert.Equal(TapCommands.PrevPage, tap.GetCommand(790, 590, 800, 600, false));
            Assert.Equal(TapCommands.NextHairpin, tap.GetCommand(10, 300, 800, 600, false));
            Assert.Equal(TapCommands.PrevHairpin, tap.GetCommand(790, 300, 800, 600, false));
            // With the double-tap flag set, the bottom-left point that gave NextPage yields
            // SmartZoom instead.
            Assert.Equal(TapCommands.SmartZoom, tap.GetCommand(10, 590, 800, 600, true));
        }

        [Fact]
        public void RegionWithNoneFallsBackToSingleTap()
        {
            var tap = new TapAssign();
            Assert.Equal(TapCommands.Menu, tap.GetCommand(10, 10, 800, 600, false));
            Assert.Equal(TapCommands.Menu, tap.GetCommand(400, 300, 800, 600, false));
            tap.ThirdQuadrant = TapCommands.LastPage;
            // (300, 400) lies left of and below the centre, because y grows downward, so the third
            // quadrant is the lower-left one.
            Assert.Equal(TapCommands.LastPage, tap.GetCommand(300, 400, 800, 600, false));
        }
    }
}
