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
    }
}
