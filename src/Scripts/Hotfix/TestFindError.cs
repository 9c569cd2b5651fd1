/*
 * Builds a manual test scene for CodeFindError and drives it from the keyboard. TestFindCodeFault
 * subscribes OnUpdate, puts an 1856 by 898 component on GRoot with a white-filled graph and a
 * "ContentContainer" of the same size, then creates a CodeFindError on that container. It logs a
 * message on completion, then calls Init with one of the config builders. The builders share a
 * sample C++ source and describe each error with row and column spans, the value and correctAnswer
 * text, a materialId and an optional linkGroupId. Keys J, K, B, N and M call CorrectAll,
 * ShowRemainingErrors, ZoomIn, ZoomOut and ZoomReset.
 */
using System.Collections.Generic;
using FairyGUI;
using VeryFS.Framework.App;
using UnityEngine;

namespace Scripts.Hotfix
{
    public  class TestFindError
    {
	    /// <summary>
	    /// Static, so the per-frame handler and the setup method share the last instance created.
	    /// </summary>
	    static CodeFindError _findError;
	    /// <summary>
	    /// Polled every frame once TestFindCodeFault has subscribed it; each key maps to one
	    /// CodeFindError call.
	    /// </summary>
	    private static void OnUpdate()
	    {
		    if (Input.GetKeyDown(KeyCode.J))
		    {
			    _findError.CorrectAll();
		    }

		    if (Input.GetKeyDown(KeyCode.K))
		    {
			    _findError.ShowRemainingErrors();
		    }

		    if (Input.GetKeyDown(KeyCode.B))
		    {
			    _findError.ZoomIn();
		    }

		    if (Input.GetKeyDown(KeyCode.N))
		    {
			    _findError.ZoomOut();
		    }

		    if (Input.GetKeyDown(KeyCode.M))
		    {
			    _findError.ZoomReset();
		    }
	    }
	    public static void TestFindCodeFault()
	    {
		    AppModule.onUpdate += OnUpdate;
		    var roller = UIObjectFactory.NewObject(ObjectType.Component).asCom;
		    roller.size = new Vector2(1856, 898);
		    GRoot.inst.AddChild(roller);

		    var blackBg = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
		    // Line size 0, and both colours white, so the graph is a plain white fill covering the
		    // whole component.
		    blackBg.DrawRect(roller.width, roller.height, 0, Color.white, Color.white);
		    roller.AddChild(blackBg);
		    var contentContainer = UIPackage.CreateObject("FindError", "ContentContainer").asCom;
		    contentContainer.size = roller.size;
		    roller.AddChild(contentContainer);
		    _findError = new CodeFindError(contentContainer, 24);
		    _findError.OnComplete = () =>
		    {
			    HotLog.Debug("[QuestionFindError]恭喜你找出全部错误");
		    };

		    // Being a constant true, this selects the long-code config; the 2x2 grid needs this
		    // value edited.
		    var longDemo = true;

		    if (longDemo)
		    {
			 	var config = BuildLongCodeDemo();
			    _findError.Init(config);

		    }
		    else
		    {
			    var config = BuildShortCodeDemo2x2();
			    _findError.Init(config);
		    }
	    }

	    /// <summary>
	    /// Shared by the grid builders; the materialId values "111" to "444" match CodeConfig ids
	    /// in those builders, and the two "bb" entries tie ids 2, 3 and 4 together.
	    /// </summary>
	    private static List<CodeFindError.AnswerCoordinate> answerCoordinates = new List<CodeFindError.AnswerCoordinate>()
	    {
		    new CodeFindError.AnswerCoordinate()
		    {
			    // In GetDemoCpp, counted from row 0, row 19 is "        cout << m << endl;", and
			    // characters 21 up to 26 are "endl;", the correctAnswer of id 7; the span of id 5
			    // likewise covers the "<<" on row 18.
			    id = "1",
			    startRow = 5, endRow = 6, value = "int cx;\n    int err = 0;", correctAnswer = "int a;\n    int n = 0;",
			    materialId = "111"
		    },

		    new CodeFindError.AnswerCoordinate()
		    {
			    id = "2",
			    startRow = 9, endRow = 10, value = "n << a;\n        af (a>5) {", correctAnswer = "n >> a;\n        if (a>5) {",
			    materialId = "111", linkGroupId = "bb"
		    },

		    new CodeFindError.AnswerCoordinate()
		    {
			    id = "3",
			    startRow = 15, endRow = 15, startCol = 25, endCol = 26, value = "}", correctAnswer = "{",
			    materialId = "222", linkGroupId = "bb"
		    },

		    new CodeFindError.AnswerCoordinate()
		    {
			    id = "4",
			    startRow = 17, endRow = 17, startCol = 8, endCol = 9, value = "{", correctAnswer = "}",
			    materialId = "222", linkGroupId = "bb"
		    },


		    new CodeFindError.AnswerCoordinate()
		    {
			    id = "5",
			    startRow = 18, endRow = 18, startCol = 13, endCol = 15, value = ">>", correctAnswer = "<<",
			    materialId = "333"
		    },

		    new CodeFindError.AnswerCoordinate()
		    {
			    id = "6",
			    startRow = 19, endRow = 19, startCol = 18, endCol = 20, value = "||", correctAnswer = "<<",
			    materialId = "333"
		    },

		    new CodeFindError.AnswerCoordinate()
		    {
			    id = "7",
			    startRow = 19, endRow = 19, startCol = 21, endCol = 26, value = "endl:", correctAnswer = "endl;",
			    materialId = "444"
		    },
	    };

	    /// <summary>
	    /// Two panels with ids "111" and "222", fed the same coordinate list, which also names
	    /// materials "333" and "444".
	    /// </summary>
	    static CodeFindError.CodeFindErrorInitConfig BuildShortCodeDemo1x2()
	    {var builder = new CodeFindError.CodeFindErrorInitConfig();
		    builder.layout = CodeFindError.Layout.Grid1x2;
		    builder.displayType = CodeFindError.AnswerDisplayType.Immediate;
		    builder.coordinates = answerCoordinates;
		    builder.codeConfigs = new[]
		    {
			    new CodeFindError.CodeConfig() { id = "111", code = GetDemoCpp()},
			    new CodeFindError.CodeConfig() { id = "222", code = GetDemoCpp()},
		    };
		    return builder;
	    }

	    static CodeFindError.CodeFindErrorInitConfig BuildShortCodeDemo2x2()
	    {
		    var builder = new CodeFindError.CodeFindErrorInitConfig();
		    builder.layout = CodeFindError.Layout.Grid2x2;
		    builder.displayType = CodeFindError.AnswerDisplayType.Immediate;
		    builder.coordinates = answerCoordinates;
		    builder.codeConfigs = new[]
		    {
			    new CodeFindError.CodeConfig() { id = "111", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "222", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "333", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "444", code = GetDemoCpp() },
		    };

		    return builder;
	    }
	    
	    /// <summary>
	    /// Six panels; the sixth uses the shorter GetDemoCpp3x3 source instead of the main sample.
	    /// </summary>
	    static CodeFindError.CodeFindErrorInitConfig BuildShortCodeDemo2x3()
	    {
		    var builder = new CodeFindError.CodeFindErrorInitConfig();
		    builder.layout = CodeFindError.Layout.Grid2x3;
		    builder.displayType = CodeFindError.AnswerDisplayType.Immediate;
		    builder.coordinates = answerCoordinates;
		    builder.codeConfigs = new[]
		    {
			    new CodeFindError.CodeConfig() { id = "111", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "222", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "333", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "444", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "555", code = GetDemoCpp() },
			    new CodeFindError.CodeConfig() { id = "666", code = GetDemoCpp3x3() },
		    };

		    return builder;
	    }


	    /// <summary>
	    /// Single panel whose CodeConfig has no id, and whose coordinates set no materialId; it
	    /// also sets fontSize 34 and uses AnswerDisplayType.None where the grids use Immediate.
	    /// </summary>
	    static CodeFindError.CodeFindErrorInitConfig BuildLongCodeDemo()
	    {
		    var demoConfig = new CodeFindError.CodeFindErrorInitConfig();
		    demoConfig.fontSize = 34;
		    demoConfig.layout = CodeFindError.Layout.LongCode;
		    demoConfig.displayType = CodeFindError.AnswerDisplayType.None;
		    demoConfig.codeConfigs = new[]
		    {
			    new CodeFindError.CodeConfig() { code = GetDemoCpp()},
		    };
		    
		    demoConfig.coordinates = new List<CodeFindError.AnswerCoordinate>()
		    {
			    new CodeFindError.AnswerCoordinate()
			    {
				    // Rows 5 and 6 of the sample hold "int a;" and "int n = 0;", so here value
				    // matches the source text and correctAnswer holds the replacement.
				    id = "1",
				    startRow = 5, endRow = 6, value = "int a;\n    int n = 0;", correctAnswer = "int b;\n    int bnx = 0;",
				    linkGroupId = "bb"
			    },

			    new CodeFindError.AnswerCoordinate()
			    {
				    id = "2",
				    startRow = 7, endRow = 7, startCol = 3, endCol = 14, value = " int x = 0", correctAnswer = " int mm = 0",
				    linkGroupId = "bb"
			    },

			    new CodeFindError.AnswerCoordinate()
			    {
				    id = "3",
				    startRow = 8, endRow = 8, startCol = 10, endCol = 27, value = "int i = 2; i <= 5",
				    correctAnswer = "int i = 1; i < 5555"
			    },

			    new CodeFindError.AnswerCoordinate()
			    {
				    id = "4",
				    startRow = 15, endRow = 15, value = "if (b>5 && a< 3) {", correctAnswer = "if (a>5 && i< 3) {xxx"
			    },
		    };
		    return demoConfig;
	    }
	    
	    
	    /// <summary>
	    /// Verbatim string, so each doubled quote stands for one quote character in the returned
	    /// text.
	    /// </summary>
	    static string GetDemoCpp3x3()
	    {
		    return @"usingusingusingusingusing
{
    cout<<""p""<<endl;
}
{
    cout<<""p""<<endl;
}
";
	    }

	    /// <summary>
	    /// Verbatim string: rows begin at "#include", row 1 is a very long line, and row indexes in
	    /// the coordinates count from this first line as 0.
	    /// </summary>
	    public static string GetDemoCpp()
	    {
		    return @"#include <iostream>
using namespace stdbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb;

int main()
{
    int a;
    int n = 0;
    int m = 0;
    for ( int i = 1; i <= 5; i++ ) {
        cin >> a;
        if (a>5) {
            n++;
        } else {
            m++;
        }
        if (a>5 && i< 3) {
        cout << i << endl;
        } 
        cout << n << endl;
        cout << m << endl;
    }
    return 0;
}";
	    }
    }
}
