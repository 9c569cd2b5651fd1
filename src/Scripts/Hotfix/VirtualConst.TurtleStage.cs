using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The stage layout settings of the C++ IDE's turtle stage, one set per prefab type.</summary>
    public partial class VirtualConst
    {
        /// <summary>How the turtle stage is shown. Values follow the natural order (the real ones are not known).</summary>
        public enum STAGETURTLEMODE
        {
            ByValue,
            Full,
        }

        /// <summary>The root folder of the IDE's settings and code files.</summary>
        public static string ROOT_SETTING = UnityEngine.Application.persistentDataPath + "/Setting";

        /// <summary>The main view's design width.</summary>
        public const float MAIN_WIDTH = VIRTUAL_WIDTH;

        /// <summary>The prefab type of the running IDE (1, 6, 7, 8: student editions).</summary>
        public static int currPriFabTypeMode;

        /// <summary>The turtle stage's current mode.</summary>
        public static STAGETURTLEMODE currStageTurtleMode = STAGETURTLEMODE.ByValue;

        /// <summary>The layout settings by prefab type; a missing type gets the default settings.</summary>
        public static readonly DefaultDictionary currentVirtualConst = new DefaultDictionary();

        /// <summary>The largest scale of the canvas.</summary>
        public float _canvusScaleLimitMax = 2f;

        /// <summary>The smallest scale of the canvas.</summary>
        public float _canvusScaleLimitMin = 0.5f;

        /// <summary>Whether the stage takes half the width.</summary>
        public bool _stageHalf;

        /// <summary>A dictionary that makes default settings for a type not yet seen.</summary>
        public class DefaultDictionary : Dictionary<int, VirtualConst>
        {
            public new VirtualConst this[int key]
            {
                get
                {
                    if (!TryGetValue(key, out var value))
                    {
                        value = new VirtualConst();
                        base[key] = value;
                    }
                    return value;
                }
                set { base[key] = value; }
            }
        }
    }
}
