// Stand-in for FairyGUI's XMLIterator (the UI library is not here): walks the tags of an XML or
// HTML source one by one, with the text between them and the attributes of each tag.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FairyGUI.Utils
{
    /// <summary>A forward-only reader of the tags of a source (one at a time, shared).</summary>
    public static class XMLIterator
    {
        public static string tagName;
        public static XMLTagType tagType;
        public static string lastTagName;

        private static string _source;
        private static int _sourceLen;
        private static int _parsePos;
        private static int _tagPos;
        private static int _tagLength;
        private static int _lastTagEnd;
        private static bool _attrParsed;
        private static bool _lowerCaseName;
        private static readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.Ordinal);

        public static void Begin(string source, bool lowerCaseName)
        {
            _source = source ?? string.Empty;
            _lowerCaseName = lowerCaseName;
            _sourceLen = _source.Length;
            _parsePos = 0;
            _lastTagEnd = 0;
            _tagPos = 0;
            _tagLength = 0;
            tagName = null;
            lastTagName = null;
        }

        /// <summary>As NextTag() (the flag is not used).</summary>
        public static bool NextTag(bool flag)
        {
            return NextTag();
        }

        /// <summary>Moves to the next tag; false at the end of the source.</summary>
        public static bool NextTag()
        {
            int pos;
            char c;
            tagType = XMLTagType.Start;
            _lastTagEnd = _parsePos;
            _attrParsed = false;
            lastTagName = tagName;

            while ((pos = _source.IndexOf('<', _parsePos)) != -1)
            {
                _parsePos = pos;
                pos++;
                if (pos == _sourceLen)
                {
                    break;
                }

                c = _source[pos];
                if (c == '!')
                {
                    if (_sourceLen > pos + 7 && string.CompareOrdinal(_source, pos - 1, "<![CDATA[", 0, 9) == 0)
                    {
                        pos = _source.IndexOf("]]>", pos, StringComparison.Ordinal);
                        tagType = XMLTagType.CDATA;
                        tagName = string.Empty;
                        _tagPos = _parsePos;
                        _tagLength = pos == -1 ? _sourceLen - _parsePos : pos + 3 - _parsePos;
                        _parsePos += _tagLength;
                        return true;
                    }

                    if (_sourceLen > pos + 2 && _source[pos + 1] == '-' && _source[pos + 2] == '-')
                    {
                        pos = _source.IndexOf("-->", pos, StringComparison.Ordinal);
                        tagType = XMLTagType.Comment;
                        tagName = string.Empty;
                        _tagPos = _parsePos;
                        _tagLength = pos == -1 ? _sourceLen - _parsePos : pos + 3 - _parsePos;
                        _parsePos += _tagLength;
                        return true;
                    }

                    pos++;
                    tagType = XMLTagType.Instruction;
                }
                else if (c == '/')
                {
                    pos++;
                    tagType = XMLTagType.End;
                }
                else if (c == '?')
                {
                    pos++;
                    tagType = XMLTagType.Instruction;
                }

                int nameStart = pos;
                while (pos < _sourceLen)
                {
                    c = _source[pos];
                    if (char.IsWhiteSpace(c) || c == '>' || c == '/')
                    {
                        break;
                    }

                    pos++;
                }

                if (pos == nameStart || (tagType == XMLTagType.Start && !char.IsLetter(_source[nameStart])))
                {
                    _parsePos++;
                    continue;
                }

                tagName = _source.Substring(nameStart, pos - nameStart);
                if (_lowerCaseName)
                {
                    tagName = tagName.ToLowerInvariant();
                }

                bool inQuote = false;
                char quote = '"';
                int end = -1;
                for (int i = pos; i < _sourceLen; i++)
                {
                    char ch = _source[i];
                    if (inQuote)
                    {
                        if (ch == quote)
                        {
                            inQuote = false;
                        }
                    }
                    else if (ch == '"' || ch == '\'')
                    {
                        inQuote = true;
                        quote = ch;
                    }
                    else if (ch == '>')
                    {
                        end = i;
                        break;
                    }
                }

                if (end == -1)
                {
                    _parsePos++;
                    continue;
                }

                if (_source[end - 1] == '/')
                {
                    tagType = XMLTagType.Void;
                }

                _tagPos = _parsePos;
                _tagLength = end + 1 - _parsePos;
                _parsePos += _tagLength;
                return true;
            }

            _tagPos = _sourceLen;
            _tagLength = 0;
            tagName = null;
            return false;
        }

        /// <summary>The source of the current tag.</summary>
        public static string GetTagSource()
        {
            return _source.Substring(_tagPos, _tagLength);
        }

        /// <summary>The position of the current tag in the source.</summary>
        public static int GetTagPos()
        {
            return _tagPos;
        }

        /// <summary>The text between the last tag and the current one, as in the source.</summary>
        public static string GetRawText()
        {
            return GetRawText(false);
        }

        public static string GetRawText(bool trim)
        {
            if (_lastTagEnd == _tagPos)
            {
                return string.Empty;
            }

            string s = _source.Substring(_lastTagEnd, _tagPos - _lastTagEnd);
            return trim ? s.Trim() : s;
        }

        public static string GetText(bool trim)
        {
            if (_lastTagEnd == _tagPos)
            {
                return string.Empty;
            }

            return XMLUtils.DecodeString(GetRawText(trim));
        }

        /// <summary>The source from a position up to the current tag, markup included; entities decoded when decode is true.</summary>
        public static string GetText(int startPos, bool trim, bool decode)
        {
            if (startPos < 0 || startPos > _tagPos)
            {
                return string.Empty;
            }

            string s = _source.Substring(startPos, _tagPos - startPos);
            if (decode)
            {
                s = XMLUtils.DecodeString(s);
            }

            return trim ? s.Trim() : s;
        }

        public static string GetAttribute(string attrName)
        {
            ParseAttributes();
            string value;
            return _attributes.TryGetValue(attrName, out value) ? value : null;
        }

        public static Hashtable GetAttributes(Hashtable result)
        {
            if (result == null)
            {
                result = new Hashtable();
            }

            ParseAttributes();
            foreach (KeyValuePair<string, string> kv in _attributes)
            {
                result[kv.Key] = kv.Value;
            }

            return result;
        }

        /// <summary>Reads name="value", name='value', name=value and bare names of the current tag.</summary>
        private static void ParseAttributes()
        {
            if (_attrParsed)
            {
                return;
            }

            _attrParsed = true;
            _attributes.Clear();
            if (tagName == null || _tagLength == 0)
            {
                return;
            }

            string s = _source;
            int i = _tagPos + 1;
            int end = _tagPos + _tagLength - 1;
            while (i < end && s[i] != ' ' && s[i] != '\t' && s[i] != '\n' && s[i] != '\r' && s[i] != '/')
            {
                i++;
            }

            while (i < end)
            {
                while (i < end && (char.IsWhiteSpace(s[i]) || s[i] == '/'))
                {
                    i++;
                }

                int nameStart = i;
                while (i < end && !char.IsWhiteSpace(s[i]) && s[i] != '=' && s[i] != '/')
                {
                    i++;
                }

                if (i == nameStart)
                {
                    break;
                }

                string attrName = s.Substring(nameStart, i - nameStart);
                while (i < end && char.IsWhiteSpace(s[i]))
                {
                    i++;
                }

                string value = string.Empty;
                if (i < end && s[i] == '=')
                {
                    i++;
                    while (i < end && char.IsWhiteSpace(s[i]))
                    {
                        i++;
                    }

                    if (i < end && (s[i] == '"' || s[i] == '\''))
                    {
                        char q = s[i];
                        int vs = ++i;
                        while (i < end && s[i] != q)
                        {
                            i++;
                        }

                        value = s.Substring(vs, i - vs);
                        i++;
                    }
                    else
                    {
                        int vs = i;
                        while (i < end && !char.IsWhiteSpace(s[i]))
                        {
                            i++;
                        }

                        value = s.Substring(vs, i - vs);
                    }
                }

                _attributes[attrName] = XMLUtils.DecodeString(value);
            }
        }
    }
}
