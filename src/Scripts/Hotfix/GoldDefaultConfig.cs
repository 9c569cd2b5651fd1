/*
 * Embeds the default coin-reward rules as one JSON text constant; nothing here reads or parses it.
 * The object holds two arrays. questionRuleCfgs has fifteen entries, and each maps a questionType
 * to a ruleType with baseCoin, baseWeight, difficultyWeights and behaviorWeights. bonusRuleCfgs
 * has three entries, behavior, speed and quality, each with baseCoin, baseWeight and itemsWeights.
 * Several question types share one ruleType. CLASS_EXAM and QUICK_ANSWER both use CLASS_EXAM,
 * CUSTOM, PYTHON and CPP all use OJQuestion, and Normal, CHOICE, COMPLETION, DRAG and CONNECT all
 * use Normal.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// The JSON sits in a C# verbatim string, so every quote inside it is written doubled, and the
    /// text opens with a newline and indentation that JSON treats as whitespace. Because the value
    /// is a const, it is copied into compiled callers, and callers in other assemblies keep the old
    /// text until they are rebuilt. Difficulty and item weights are keyed by the strings "1" to "5"
    /// (or "1" to "3"), since JSON object keys are strings. CLASS_EXAM, QUICK_ANSWER and
    /// AttendClass set difficultyWeights to null, so a reader meets null there instead of a table.
    /// Type names mix cases such as AttendClass and CLASS_EXAM, so keep every spelling exact when
    /// editing.
    /// </summary>
    public class GoldDefaultConfig
    {
        // 金币系统默认配置
        public const string goldConfigJson = @"
        {
            ""questionRuleCfgs"": [{
                ""questionType"": ""CLASS_EXAM"",
                ""ruleType"": ""CLASS_EXAM"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": null,
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }, {
                ""questionType"": ""QUICK_ANSWER"",
                ""ruleType"": ""CLASS_EXAM"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": null,
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }, {
                ""questionType"": ""AttendClass"",
                ""ruleType"": ""AttendClass"",
                ""baseCoin"": 50,
                ""baseWeight"": 1,
                ""difficultyWeights"": null,
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""withinHalfOnHourWeight"": 2
                }
            }, {
                ""questionType"": ""CUSTOM"",
                ""ruleType"": ""OJQuestion"",
                ""baseCoin"": 10,
                ""baseWeight"": 4,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""PYTHON"",
                ""ruleType"": ""OJQuestion"",
                ""baseCoin"": 10,
                ""baseWeight"": 4,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""CPP"",
                ""ruleType"": ""OJQuestion"",
                ""baseCoin"": 10,
                ""baseWeight"": 4,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""DEBUG"",
                ""ruleType"": ""RunCode"",
                ""baseCoin"": 10,
                ""baseWeight"": 3,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }, {
                ""questionType"": ""READCODE"",
                ""ruleType"": ""ReadCode"",
                ""baseCoin"": 10,
                ""baseWeight"": 2,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""Normal"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""CHOICE"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""COMPLETION"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""DRAG"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""CONNECT"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""RECORD"",
                ""ruleType"": ""Record"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""FINDERROR"",
                ""ruleType"": ""FindError"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }],
            ""bonusRuleCfgs"": [{
                ""ruleType"": ""behavior"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""itemsWeights"": {
                    ""1"": 1,
                    ""2"": 1,
                    ""3"": 1
                }
            }, {
                ""ruleType"": ""speed"",
                ""baseCoin"": 10,
                ""baseWeight"": 2,
                ""itemsWeights"": {
                    ""1"": 1,
                    ""2"": 1
                }
            }, {
                ""ruleType"": ""quality"",
                ""baseCoin"": 10,
                ""baseWeight"": 3,
                ""itemsWeights"": {
                    ""1"": 1,
                    ""2"": 1.2,
                    ""3"": 2
                }
            }]
        }";
    }
}
