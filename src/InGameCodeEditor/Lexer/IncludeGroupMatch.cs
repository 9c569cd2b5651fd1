/*
 * Highlights the rest of an include line: it matches only when the preceding matcher's text was
 * exactly "#include", then consumes characters up to a line break or end of stream, and it
 * supplies a color opener cached per instance in one of three markup formats.
 */
using System;
using InGameCodeEditor.Lexer;
using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    [System.Serializable]
    public sealed class IncludeGroupMatch : MatchLexer
    {
        private const string KeyWord = @"#include";
        
        [NonSerialized]
        private string htmlColor = null;

        [Tooltip("The color that all keywords in this group will be highlighted with")]
        public Color highlightColor = Color.black;

        #region Override Methods

        public override string HTMLColor
        {
            get
            {
                //Build the HTML highlight opener since its not been built already
                if (htmlColor == null)
                {
                    // Built once and cached, so later changes to highlightColor or the format
                    // flags do not alter it; black gives "<font color=#000000>", "[color=#000000]"
                    // or "<#000000>".
                    if (FGUIHtmlColor)
                    {
                        htmlColor = "<font color="+"#" + ColorUtility.ToHtmlStringRGB(highlightColor)+">";
                    }
                    else if (UBBColor)
                    {
                        htmlColor = "[color="+"#"+ColorUtility.ToHtmlStringRGB(highlightColor) + "]";
                    }
                    else
                    {
                        htmlColor = "<" + "#" + ColorUtility.ToHtmlStringRGB(highlightColor) + ">";
                    }
                }

                return htmlColor;
            }
        }

        /// <summary>
        /// Called to check if a match has taken place.  Only overwrite if extending the class.
        /// </summary>
        /// <param name="lexer">The lexer that is performing the matching.</param>
        public override bool IsImplicitMatch(ILexer lexer)
        {
            //判定前文为#include
            if (lexer.LastMatcher == null || lexer.LastMatcher.MatchedContext != KeyWord)
                return false;
            
            int temp = 0;
            // The terminating CR or LF is read as well, and a character read when the lexer
            // reports end of stream is not counted; after "#include", " <iostream>\r\n" counts 11
            // characters and returns true, while an immediate line break counts 0 and returns
            // false.
            while (true)
            {
                char c = lexer.ReadNext();
                if (!IsEndLineOrEndFile(lexer,c))
                {
                    temp++;
                }
                else
                {
                    break;
                }
            }
            return temp > 0;
        }

        private bool IsEndLineOrEndFile(ILexer lexer,char character)
        {
            if (lexer.EndOfStream || character == '\n' || character == '\r')
                return true;

            return false;
        }
        #endregion
    }
}
