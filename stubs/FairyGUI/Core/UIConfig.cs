// Stand-in for FairyGUI's UIConfig (the UI library is not here): global UI settings.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Global settings of the UI.</summary>
    public class UIConfig
    {
        public static string defaultFont = string.Empty;
        public static string globalModalWaiting;
        public static string windowModalWaiting;
        public static Color modalLayerColor = new Color(0f, 0f, 0f, 0.4f);
        public static string buttonSound;
        public static float buttonSoundVolumeScale = 1f;
        public static string horizontalScrollBar;
        public static string verticalScrollBar;
        public static float defaultScrollStep = 25;
        public static float defaultScrollDecelerationRate = 0.967f;
        public static ScrollBarDisplayType defaultScrollBarDisplay = ScrollBarDisplayType.Default;
        public static bool defaultScrollTouchEffect = true;
        public static bool defaultScrollBounceEffect = true;
        public static float defaultScrollSnappingThreshold = 0.1f;
        public static float defaultScrollPagingThreshold = 0.3f;
        public static string popupMenu;
        public static string popupMenu_seperator;
        public static string loaderErrorSign;
        public static string tooltipsWin;
        public static int defaultComboBoxVisibleItemCount = 10;
        public static int touchScrollSensitivity = 20;
        public static int touchDragSensitivity = 10;
        public static int clickDragSensitivity = 2;
        public static bool bringWindowToFrontOnClick = true;
        public static float inputCaretSize = 1;
        public static Color inputHighlightColor = new Color32(255, 223, 141, 128);
        public static float frameTimeForAsyncUIConstruction = 0.002f;
        public static bool depthSupportForPaintingMode = true;
        public static bool enhancedTextOutlineEffect;
        public static bool makePixelPerfect;
    }
}
