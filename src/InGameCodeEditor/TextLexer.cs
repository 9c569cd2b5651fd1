/*
 * Supplies ready-made settings for a C++ code editor: DefaultConfigs lazily builds one shared
 * language theme (delimiters, a keyword group, an include matcher, symbol, number, comment and
 * literal groups, and brace-based auto indent) and one editor theme, and returns fixed sample C++
 * sources. CodeEditorTheme holds the editor's colors and a switch for syntax highlighting, with
 * defaults that the shared editor theme partly overrides. IndentItem pairs a line number with a
 * count and a list of horizontal offsets.
 */
using InGameCodeEditor.Lexer;
using UnityEngine;

namespace InGameCodeEditor
{
    internal class IndentItem
    {
        public int cnt;//////////  右{多于左{的数量
        public int line;/////////  此行行号
        /// <summary>
        /// offsetX starts as an empty list, so a newly created item never holds a null list.
        /// </summary>
        public System.Collections.Generic.List<float> offsetX = new System.Collections.Generic.List<float>();
    }

    
    /// <summary>
    /// 默认配置
    /// </summary>
    public static class DefaultConfigs
    {
        /// <summary>
        /// Backing fields for the lazily built defaults; each stays null until its property is
        /// first read and is reused from then on.
        /// </summary>
        private static CodeLanguageTheme _languageTheme;
        private static CodeEditorTheme _editorTheme;
        
        /// <summary>
        /// Builds the C++ language theme on first access and returns the same instance on every
        /// later call, so a caller that edits one of its groups changes it for every other caller
        /// too.
        /// </summary>
        public static CodeLanguageTheme LanguageTheme
        {
            get
            {
                if (_languageTheme == null)
                {
                    _languageTheme = new CodeLanguageTheme();
                    _languageTheme.languageName = "cpp";
                    // Delimiters are one space-separated string of single characters, unlike the
                    // keyword list below, which also carries CRLF breaks between its words.
                    _languageTheme.delimiterSymbols = "[ ] ( ) { } ; : , .";
                    // The include matcher gets its own color; it only matches when the previous
                    // matcher's text is exactly "#include", and then takes the rest of that line,
                    // such as " <iostream>".
                    _languageTheme.includeGroup = new IncludeGroupMatch()
                    {
                        highlightColor = new Color32(197,6,11,255)
                    };
                    // Only one keyword group is defined, and it is case sensitive, so a
                    // differently cased word such as "Int" is not taken for "int".
                    _languageTheme.keywordGroups = new []
                    {
                        new KeywordGroupMatch()
                        {
                            // The list holds "#include" among ordinary keywords, the exact text
                            // IncludeGroupMatch expects from the preceding matcher; "namespace" is
                            // listed here too and also has an entry in specialColors, mapped to an
                            // opener that MatchLexer.BuildHtmlColor prebuilds from a separate
                            // color.
                            keywords = "alignas alignof and and_eq asm auto \r\n bitand bitor bool break case catch \r\n char char8_t char16_t char32_t class compl \r\n concept const consteval constexpr constinit const_cast \r\n continue co_await co_return co_yield decltype default \r\n delete do double dynamic_cast else enum \r\n explicit export extern false float for \r\n friend goto if inline int long \r\n mutable new noexcept not not_eq \r\n nullptr operator or or_eq private protected \r\n public register reinterpret_cast requires return short \r\n signed sizeof static static_assert static_cast struct \r\n switch template this thread_local throw true \r\n try typedef typeid typename union unsigned \r\n using virtual void volatile wchar_t while \r\n xor xor_eq #include namespace",
                            highlightColor = new Color32(0,0,255,255),
                            caseSensitive = true,
                            specialColors = new System.Collections.Generic.Dictionary<string, string>()
                            {
                                {"namespace", MatchLexer.BuildHtmlColor(new Color32(104,118,135,255), true)}
                            }
                        }
                    };
                    
                    // Symbols mix single characters with multi-character operators such as <<= and
                    // =>, all separated by single spaces.
                    _languageTheme.symbolGroup = new SymbolGroupMatch()
                    {
                        symbols = "[ ] . ? : + - * / % & | ^ ~ = < > ++ -- && || << >> == != <= >= += -= *= /= %= &= |= ^= <<= >>= -> ?? =>",
                        highlightColor = new Color32(104,118,135,255)
                    };

                    // Numbers use the same highlight color value as the keywords.
                    _languageTheme.numberGroup = new NumberGroupMatch()
                    {
                        highlightNumbers = true,
                        highlightColor = new Color32(0,0,255,255)
                    };

                    _languageTheme.commentGroup = new CommentGroupMatch()
                    {
                        lineCommentStart = "//",
                        blockCommentStart = "/*",
                        blockCommentEnd = "*/",
                        lineCommentHasPresedence = true,
                        highlightColor = new Color32(76,136,107,255)
                    };

                    _languageTheme.literalGroup = new LiteralGroupMatch()
                    {
                        highlightLiterals = true,
                        highlightColor = new Color32(3,106,7,255)
                    };

                    // Auto indent is switched on in contextual tab mode, with braces set as the
                    // increase and decrease characters.
                    _languageTheme.autoIndent = new AutoIndent()
                    {
                        autoIndentMode = AutoIndent.IndentMode.AutoTabContextual,
                        allowAutoIndent = true,
                        indentIncreaseCharacter = '{',
                        indentDecreaseCharacter = '}'
                    };
                }
                return _languageTheme;
            }
        }

        /// <summary>
        /// Lazily builds a CodeEditorTheme that keeps its field defaults except two: the
        /// current-line highlight and the line-number background, which are both set to one
        /// identical color.
        /// </summary>
        public static CodeEditorTheme EditorTheme
        {
            get
            {
                if (_editorTheme == null)
                {
                    _editorTheme = new CodeEditorTheme();
                    _editorTheme.lineHighlightColor = new Color32(240,241,243,255);
                    _editorTheme.lineNumberBackgroundColor = new Color32(240,241,243,255);
                }

                return _editorTheme;
            }
        }

        /// <summary>
        /// Returns a short fixed C++ program with CRLF line ends, tab indentation and one line
        /// indented with spaces; the text is a literal, so every call returns equal content.
        /// </summary>
        public static string GetDemoCpp()
        {
            return "#include <iostream>\r\nusing namespace std;\r\nint main()\r\n{\r\n\tint n;\r\n\tcin>>n;\r\n\tchar c;\r\n\tint cnt=0;\r\n\tfor(int i=0;i<n;i++)\r\n\t{\r\n\t\tcin>>c;\r\n\t\tif(c>='A'&&c<='Z')\r\n\t\t{\r\n            cout<<\"jkfdjalfjalkdfjadfk\"<<endl;\r\n\t\t\tcnt++;\r\n\t\t}\r\n\t}\r\n\tcout<<cnt<<endl;\r\n\treturn 0;\r\n}";
        }
        
        /// <summary>
        /// A longer sample with five #include lines, a block comment, and some lines indented far
        /// deeper than their nesting, all separated by CRLF.
        /// </summary>
        public static string GetDemoLongCpp()
        {
            return "#include <string>\r\n#include \"PhysicsEngine.h\"\r\n#include \"PhysicsWorld.h\"\r\n#include \"Log.h\"\r\n#include \"ode /ode.h\"\r\n\r\nusing namespace std;\r\n\r\nint main()\r\n{\r\n    for(int i = 0; i < 5; ++i) {\r\n    }\r\n    for (int i = 0; i < 5; ++i) {\r\n    }\r\n    cout << \"xxxxx\" << endl;\r\n    return 0;\r\n}\r\n\r\nstatic PhysicsEngine* s_physicsEngine;\r\nPhysicsEngine* PhysicsInit()\r\n{\r\n    if (nullptr == s_physicsEngine)\r\n    {\r\n        s_physicsEngine = new PhysicsEngine();\r\n    }\r\n\r\n    return s_physicsEngine;\r\n}\r\n\r\nvoid PhysicsShutdown()\r\n{\r\n    if (nullptr != s_physicsEngine)\r\n    {\r\n                                           delete s_physicsEngine;\r\n                                           s_physicsEngine = nullptr;\r\n        {\r\n                            cout << \"bbb\" << endl;\r\n        }\r\n    }\r\n}\r\n\r\nPhysicsWorld* CreateWorld()\r\n{\r\n    if (nullptr == s_physicsEngine)\r\n    {\r\n        return nullptr;\r\n    }\r\n\r\n    Log::LogMessage(\"PhysicsWorld::CreateWorld\");\r\n    return s_physicsEngine->CreateWorld();\r\n}\r\n\r\nMass AssemblyBoxMass(dReal density, dReal x, dReal y, dReal z)\r\n{\r\n    dMass m;\r\n    dMassSetBox(&m, density, x, y, z);\r\n    dMassAdjust(&m, 1);\r\n\r\n    Mass ret;\r\n    ret.mass = m.mass;\r\n\r\n    memcpy(&ret.c, m.c, sizeof(m.c));\r\n    memcpy(&ret.I.m0, &m.I[0], sizeof(ret.I.m0));\r\n    memcpy(&ret.I.m1, &m.I[3], sizeof(ret.I.m1));\r\n    memcpy(&ret.I.m2, &m.I[6], sizeof(ret.I.m2));\r\n    memcpy(&ret.I.m3, &m.I[9], sizeof(ret.I.m3));\r\n\r\n    /*char buff[1024];\r\n    sprintf_s(buff, 1024, \" % f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f %f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f,%f\", ret.mass,\r\n        ret.c.x, ret.c.y, ret.c.z, ret.I.m0[0], ret.I.m0[1], ret.I.m0[2],\r\n        ret.I.m1[0], ret.I.m1[1], ret.I.m1[2],\r\n        ret.I.m2[0], ret.I.m2[1], ret.I.m2[2],\r\n        ret.I.m3[0], ret.I.m3[1], ret.I.m3[2],\r\n        m.mass, m.c[0], m.c[1], m.c[2],\r\n        m.I[0], m.I[1], m.I[2], m.I[3],\r\n        m.I[4], m.I[5], m.I[6], m.I[7],\r\n        m.I[8], m.I[9], m.I[10], m.I[11]);\r\n    Log::LogMessage(buff);*/\r\n\r\n    return ret;\r\n}\r\n\r\nPhysicsEngine::PhysicsEngine()\r\n{\r\n    dInitODE2(0);\r\n\r\n    Log::LogMessage(\"PhysicsEngine::ctor in cpp\");\r\n}\r\n\r\nPhysicsEngine::~PhysicsEngine()\r\n{\r\n    Log::LogMessage(\"PhysicsEngine::dtor in cpp\");\r\n\r\n    for (int i = 0; i < m_physicWorlds.size(); ++i)\r\n    {\r\n        PhysicsWorld* world = m_physicWorlds[i];\r\n        delete world;\r\n    }\r\n    m_physicWorlds.clear();\r\n\r\n    dCloseODE();\r\n}\r\n\r\nPhysicsWorld* PhysicsEngine::CreateWorld()\r\n{\r\n    PhysicsWorld* world = new PhysicsWorld();\r\n    m_physicWorlds.push_back(world);\r\n\r\n    return world;\r\n}";
        }

        /// <summary>
        /// This sample uses bare LF line ends for its first part and CRLF for the rest, so one text
        /// mixes both; IncludeGroupMatch ends an include line at either character.
        /// </summary>
        public static string GetDemoCpp2()
        {
            return "#include<bits/stdc++.h>\nusing namespace std;\nstruct Node \n{\n\tint val;\n\tNode *nxt;\n};\nint n;\nvoid tailInsert(Node *h);\nvoid func(Node *h);\nNode* find(Node *head, int key)\n{\n    Node *p = head;\n    while(p)\n    {\n        if(p -> val == key)\n        {\n            break;\n        }\n        p = p->nxt;\n    }\n    return p;\n}\nvoid insert(Node *head, int key, int value)\n{\n\tNode *p = find(head, key);\n    Node *newNode = new Node;\n\tnewNode -> val = value;\n\tnewNode -> nxt = p -> nxt;\n\tp -> nxt = newNode;\n}\n\n\nint main()\n{\n    cin >> n;\n    Node *head = new Node;\n    tailInsert(head);\n\tint key, value;\n    cin >> key >> value;\n    insert(head, key, value);\n    func(head);\n    return 0;\n}\nvoid func(Node *h)\n{\n    Node *q = h;\n    while(q)\n    {\n        cout << q->val << \" \";\n        q = q->nxt;\r\n        }\r\n    }\r\n    void tailInsert(Node* h)\r\n    {\r\n        Node* tail = h;\r\n        cin >> tail->val;\r\n        tail->nxt = nullptr;\r\n        for (int i = 2; i <= n; i++)\r\n        {\r\n            Node* p = new Node;\r\n            cin >> p->val;\r\n            tail->nxt = p;\r\n            tail = p;\r\n        }\r\n        tail->nxt = nullptr;\r\n    }";
        }
    }

    /// <summary>
    /// The theme that the editor will be rendered with.
    /// </summary>
    public class CodeEditorTheme
    {
        /// <summary>
        /// The color of the caret.
        /// </summary>
        public Color caretColor = new Color32(51, 51, 51, 255);

        /// <summary>
        /// The color of the text within the editor.
        /// </summary>
        public Color textColor = new Color32(51, 51, 51, 255);

        /// <summary>
        /// The color of the editor background.
        /// </summary>
        public Color backgroundColor = new Color32(252, 252, 252, 255);

        /// <summary>
        /// The color of the line that the caret is currently on.
        /// </summary>
        public Color lineHighlightColor = new Color32(226, 225, 225, 255);

        /// <summary>
        /// The color of the background for the line numbers.
        /// </summary>
        public Color lineNumberBackgroundColor = new Color32(255, 255, 254, 255);

        /// <summary>
        /// The color of the line numbers.
        /// </summary>
        public Color lineNumberTextColor = new Color32(43, 145, 175, 255);

        /// <summary>
        /// The color of the scrollbar tracking.
        /// </summary>
        public Color scrollbarColor = new Color32(193, 193, 192, 255);

        /// <summary>
        /// Should the text in the editor be allowed to be syntax highlighted?
        /// </summary>
        public bool allowSyntaxHighlighting = true;
    }
}
