/*
 * Simulates a web request without any network access. After a wait it fills a WebRequestResponse
 * with canned data chosen by URL and then always calls Finished. A static counter shared by every
 * instance rotates the results through three outcomes: canned success data, a logic error carried
 * in the payload, and a network-style error. Retries are turned off. The nested LogicError builds
 * the errcode/errmsg object that ViewRequestResponse.From reads back.
 */
using LitJson;
using UnityEngine;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix {

    public class DummyWebRequestTask : WebRequestTask {
        /// <summary>
        /// Shared by all instances and only ever incremented, so the outcome depends on how many
        /// dummy requests ran before this one. For example, the fourth request overall (counter 3)
        /// gets case 0 again.
        /// </summary>
        private static int statusCounter = 0;

        /// <summary>
        /// With zero retries, CanRetry is false once Start has counted one try, so a task that ends
        /// in Error goes straight to the failure path in the queue.
        /// </summary>
        public override int retryCount => 0;

        public override ulong downloadedBytes => 0;

        public DummyWebRequestTask(object context, string url, JsonData json) : base(context, url, json, "") {

        }

        /// <summary>
        /// The task stays in Running status during this wait; the response is built, and Finished
        /// called, only after it.
        /// </summary>
        protected override async FSTask OnStart() {
            await FSTask.Delay(1000);
            response = new WebRequestResponse();

            // The counter modulo 3 picks the outcome: 0 gives canned success data per URL, 1 a
            // logic error, 2 a network-style error.
            switch (statusCounter % 3) {
                case 0:
                    response.errorCode = 0;
                    if (_url.Contains("/einstein-logic/v5/recommendHomePage")) {
                        HomepageRecommend recommendation = new HomepageRecommend();
                        recommendation.name = "测试Level名称";
                        recommendation.unitData.unitInfo.name = "测试单元名称";
                        recommendation.unitData.unitProgress.chapterCompletePercents = new LessonCompletePercent[]{
                            new() {completePercent = 100, chapterType = "LEARNING_LINK"},
                            new() {completePercent = 100, chapterType = "PROTECT"},
                            new() {completePercent = 30, chapterType = "PRACTICE"},
                        };
                        // The recommendation is serialized and wrapped under a data key, the same
                        // envelope the other branches use.
                        response.data = new JsonData {
                            ["data"] = recommendation.ToJson()
                        };
                    } else if (_url.Contains("/einstein-logic/v5/subjects")) {
                        string json = "{\"data\":[{\"bigSubjectName\":\"图形化编程\",\"ccDatas\":[{\"ccIds\":[1,10],\"ccName\":\"正式项目\",\"directionList\":[{\"courseCategoryId\":1,\"name\":\"正课\",\"subjectId\":1},{\"courseCategoryId\":10,\"name\":\"编程 - 一周两课\",\"subjectId\":17}],\"existsSubjectMap\":{\"1\":[1],\"17\":[10]}}],\"subjectIds\":[1,17]},{\"bigSubjectName\":\"Python\",\"ccDatas\":[{\"categoryType\":3,\"ccIds\":[2],\"ccName\":\"活动项目\",\"directionList\":[{\"courseCategoryId\":2,\"name\":\"拓展课\",\"subjectId\":2}],\"existsSubjectMap\":{\"2\":[2]}},{\"categoryType\":1,\"ccIds\":[2],\"ccName\":\"拓展项目\",\"directionList\":[{\"courseCategoryId\":2,\"name\":\"拓展课\",\"subjectId\":2}],\"existsSubjectMap\":{\"2\":[2]}}],\"subjectIds\":[2]},{\"bigSubjectName\":\"C++\",\"ccDatas\":[{\"ccIds\":[10],\"ccName\":\"正式项目\",\"directionList\":[{\"courseCategoryId\":10,\"name\":\"实操课\",\"subjectId\":3}],\"existsSubjectMap\":{\"3\":[10]}}],\"subjectIds\":[3]}]}";
                        // Replaces the zero error code set above with a specific APIResponseCode
                        // value while still providing data.
                        response.errorCode = (int)APIResponseCode.Code12950;
                        response.data = JsonMapper.ToObject(json);
                    } else if (_url.Contains("/einstein-logic/v3/banner?userId=")) {
                        response.data = new JsonData {

                        };
                    } else if (_url.Contains("/live-api/v1/live/common/info")) {
                    } else if (_url.Contains("/bill-service/v1/billAccount?userId=")) {
                        response.data = new JsonData {
                            ["data"] = new JsonData {
                                ["num"] = 50
                            }
                        };
                    } else if (_url.Contains("/einstein-logic/v1/relatedExtendedLesson")) {
                        // SetJsonType forces the array type so the value serializes as a JSON
                        // array; the array then holds one empty object.
                        JsonData arr = new();
                        arr.SetJsonType(JsonType.Array);
                        arr.Add(new JsonData{

                        });
                        response.data = new JsonData {
                            ["data"] = new JsonData {
                                ["extendedLesson"] = arr
                            }
                        };
                    } else if (_url.Contains("/einstein-logic/v3/user/profile")) {
                        // Reached only when counter % 3 == 0, that is counter 0, 3, 6, 9 and 12,
                        // which give counter % 5 of 0, 3, 1, 4 and 2. Over fifteen calls every
                        // profile variant appears; for example, counter 6 yields the all-zero
                        // counts.
                        JsonData data = null;
                        if (statusCounter % 5 == 1) {
                            data = JsonMapper.ToObject("{\"homeworkTotalCount\":0,\"mistakeTotalCount\":0}");
                        } else if (statusCounter % 5 == 2) {
                            data = JsonMapper.ToObject("{\"homeworkTotalCount\":10000,\"mistakeTotalCount\":2000}");
                        } else if (statusCounter % 5 == 3) {
                            data = JsonMapper.ToObject("{\"homeworkTotalCount\":0,\"mistakeTotalCount\":2000}");
                        } else {
                            data = JsonMapper.ToObject("{\"homeworkTotalCount\":11,\"mistakeTotalCount\":19}");
                        }
                        response.data = new JsonData {
                            ["data"] = data
                        };
                    } else if (_url.Contains("/einstein-logic/v2/classes?userId=")) {
                        string jStr = "[{\"classId\":44816,\"className\":\"测试创意空间0909\",\"counselorId\":30004616,\"status\":\"PUBLISHED\",\"termId\":1685,\"userCount\":17,\"courseType\":18,\"courseGroup\":2,\"test\":1},{\"classId\":44799,\"className\":\"测试推荐课\",\"counselorId\":30004616,\"status\":\"PUBLISHED\",\"termId\":1684,\"userCount\":94,\"courseType\":18,\"courseGroup\":1,\"test\":1}]";
                        JsonData data = JsonMapper.ToObject(jStr);
                        response.data = new JsonData {
                            ["data"] = data
                        };
                    } else if (_url.Contains("/einstein-logic/v1/reddot/quality/search")) {
                        long timestamp = TimeUtil.GetTimestampSecond();
                        // Seconds times 1000 gives a millisecond finishTime; for example, 5
                        // becomes 5000.
                        string jStr = "{\"homeworkId\":0,\"subjectId\":11,\"courseCategoryId\":0,\"templateId\":0,\"courseId\":0,\"finishTime\":" + (timestamp * 1000) + ",\"unitId\":0}";
                        JsonData data = JsonMapper.ToObject(jStr);
                        response.data = new JsonData {
                            ["data"] = data
                        };
                    } else {
                        // An unmatched URL in the success slot still gets Code1 and no data.
                        response.errorCode = (int)APIResponseCode.Code1;
                    }
                    break;
                case 1:
                    // The transport-level code is Code0 while the payload carries errcode 5, so
                    // the failure shows only once the payload is parsed, for example by
                    // ViewRequestResponse.From.
                    response.errorCode = (int)APIResponseCode.Code0;
                    response.data = new LogicError {
                        code = 5,
                        error = "dummy errror"
                    }.ToJson();
                    break;
                case 2:
                    response.errorCode = (int)APIResponseCode.Code1;
                    response.errorMessage = "Network connection error";
                    break;
            }

            // Advanced after the response is built, so the next request from any instance moves on
            // to the next outcome.
            statusCounter++;

            // Every path ends in Finished, so the status is Success even for the error outcomes;
            // callers must inspect the response to tell them apart.
            Finished();
        }

        /// <summary>
        /// Produces the errcode/errmsg keys that ViewRequestResponse.From checks first.
        /// </summary>
        class LogicError {
            public int code;
            public string error;

            public JsonData ToJson() {
                JsonData data = new JsonData();
                data["errcode"] = code;
                data["errmsg"] = error;
                return data;
            }
        }
    }
}
