/*
 * Maps a tap on the page area to a command. A double tap maps straight to DoubleTap; otherwise the
 * position picks a corner, an edge band or a quadrant, and any region set to None falls back to
 * SingleTap. The constructor loads the default mapping, so every field is set from the start.
 */
using System;

namespace PageViewer {
    public class TapAssign {
        public Int32 EdgeWidth;
        public TapCommands TopLeftCorner    ;
        public TapCommands TopRightCorner   ;
        public TapCommands BottomLeftCorner ;
        public TapCommands BottomRightCorner;
        public TapCommands LeftSide         ;
        public TapCommands RightSide        ;
        public TapCommands TopSide          ;
        public TapCommands BottomSide       ;
        public TapCommands FirstQuadrant    ;
        public TapCommands SecondQuadrant   ;
        public TapCommands ThirdQuadrant    ;
        public TapCommands FourthQuadrant   ;
        public TapCommands SingleTap        ;
        public TapCommands DoubleTap        ;
        public TapAssign() {
            LoadPreset_Default();
        }
        // プリセット：デフォルトマッピング
        public void LoadPreset_Default() {
            // Thickness of each edge band, in the same units as the coordinates passed to
            // GetCommand.
            EdgeWidth          = 100;           
            TopLeftCorner      = TapCommands.None           ;
            TopRightCorner     = TapCommands.None           ;
            BottomLeftCorner   = TapCommands.NextPage       ;
            BottomRightCorner  = TapCommands.PrevPage       ;
            LeftSide           = TapCommands.NextHairpin    ;
            RightSide          = TapCommands.PrevHairpin    ;
            TopSide            = TapCommands.None           ;
            BottomSide         = TapCommands.None           ;
            FirstQuadrant      = TapCommands.None           ;
            SecondQuadrant     = TapCommands.None           ;
            ThirdQuadrant      = TapCommands.None           ;
            FourthQuadrant     = TapCommands.None           ;
            SingleTap          = TapCommands.Menu           ;
            DoubleTap          = TapCommands.SmartZoom      ;
        }
        // タップ位置からコマンドを決める（コーナー、辺、象限の順。None の領域はシングルタップ）
        public TapCommands GetCommand(Double x, Double y, Double width, Double height, Boolean doubleTap) {
            if (doubleTap) {
                return DoubleTap;
            }
            // A band is hit when the tap lies closer than EdgeWidth to that edge. If the area is
            // narrower than two bands, left and right can both be true, and the left-side branches
            // win.
            Boolean left   = x < EdgeWidth;
            Boolean right  = width - x < EdgeWidth;
            Boolean top    = y < EdgeWidth;
            Boolean bottom = height - y < EdgeWidth;
            TapCommands command;
            // Corners are tested before sides, so a tap where two bands overlap counts as a
            // corner. With width 1000, height 800 and EdgeWidth 100, a tap at (50, 750) is
            // bottom-left and gives NextPage by default.
            if (top && left) {
                command = TopLeftCorner;
            } else if (top && right) {
                command = TopRightCorner;
            } else if (bottom && left) {
                command = BottomLeftCorner;
            } else if (bottom && right) {
                command = BottomRightCorner;
            } else if (left) {
                command = LeftSide;
            } else if (right) {
                command = RightSide;
            } else if (top) {
                command = TopSide;
            } else if (bottom) {
                command = BottomSide;
            } else if (y < height / 2) {
                command = (x >= width / 2) ? FirstQuadrant : SecondQuadrant;
            } else {
                command = (x < width / 2) ? ThirdQuadrant : FourthQuadrant;
            }
            if (command == TapCommands.None) {
                return SingleTap;
            }
            return command;
        }
    }
}
