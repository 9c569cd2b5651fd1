/*
 * Describes one fill-in blank of a program-reading question as read from config. Unset keys fall
 * back to a width of 100, the "OLD" keyboard skin, and flags that are off.
 */
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player
{
    public class PBBlankOption
    {
        public string uuid;
        public string answerRegex;
        public int width;
        public bool lockEnglishInput;
        public bool enableNewline;
        public string keyBoardSkin;
        public List<string> blankAnswer = new List<string>();
        /// <summary>
        /// This field is not read from config, so it stays System for every blank.
        /// </summary>
        public eKeyboardType keyboardType = eKeyboardType.System;

        public PBBlankOption(IConfig jsonConfig)
        {
            uuid = jsonConfig.ReadString("uuid", "");
            answerRegex = jsonConfig.ReadString("answerRegex", "");
            width = jsonConfig.ReadInt("width", 100);
            lockEnglishInput = jsonConfig.ReadBool("lockEnglishInput", false);
            enableNewline = jsonConfig.ReadBool("enableNewline", false);
            keyBoardSkin = jsonConfig.ReadString("keyBoardSkin", "OLD");
            blankAnswer.AddRange(jsonConfig.ReadStringArray("blankAnswer"));
            // ";;" in a stored answer stands for a line break, so "a;;b" becomes "a\nb". This runs
            // after AddRange, so every answer in the list is converted.
            blankAnswer = blankAnswer.Select(s => s.Replace(";;", "\n")).ToList();
        }
    }
}
