using LitJson;
using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// C++ runs in the coding lessons, as shown to the student: the compiler's errors turned into
    /// tips on the student's own lines, the compile service's reply, and the judge's verdict.
    /// </summary>
    public class CodeRunTests
    {
        [Fact]
        public void CompileErrorIsShownOnTheStudentsOwnLine()
        {
            OnlineCompileErrorParse parse = OnlineCompileErrorParse.Instance;

            // The file compiled has 10 template lines before the student's 20.
            Assert.Equal("第5行 'x' 没有被定义",
                parse.CovertError("main.cpp:15:3: error: 'x' was not declared in this scope", 10, 20));
            // Only the first error is translated.
            Assert.Equal("第2行 'y' 前缺少分号 ';'",
                parse.CovertError("main.cpp:12:9: error: expected ';' before 'y'\nmain.cpp:14:1: error: 'z' was not declared in this scope", 10, 20));
            // An error inside the template lines has no student line: the raw text comes back
            // with its location cut off.
            Assert.Equal("main-1 'x' was not declared in this scope",
                parse.CovertError("main.cpp:4:3: error: 'x' was not declared in this scope", 10, 20));
            // An error no rule knows is shown raw.
            Assert.Equal("main3 something odd",
                parse.CovertError("main.cpp:13:1: error: something odd", 10, 20));
            Assert.Equal("运行超时", parse.CovertError("timeOut", 0, 20));
        }

        [Fact]
        public void JudgedRunErrorIsShownInTheStudentsWords()
        {
            // As the C++ IDEs hand the message on once its lines are the student's own
            // (CppCodeViewController.CheckSystemError, CppNewCodeViewController.ReplaceErrorMessage).
            Assert.Equal("第3行 'x' 没有被定义",
                IL2CppUtility.ReplaceTranslateMessage("main.c:3:5: error: 'x' was not declared in this scope"));
            Assert.Equal("main.c:3:5: warning: unused variable 'y'",
                IL2CppUtility.ReplaceTranslateMessage("main.c:3:5: warning: unused variable 'y'"));
        }

        [Fact]
        public void CompileServiceReplyIsReadIntoTheResult()
        {
            var result = new OnlineCompileResult();

            result.PraseJson(JsonMapper.ToObject("{\"errCode\":220004,\"errMsg\":\"busy\"}"));
            Assert.False(result.isSuccess);
            Assert.Equal(220004, result.errorCode);
            Assert.Equal("busy", result.errorMessage);

            // Accepted, but the compile has not finished yet.
            result.PraseJson(JsonMapper.ToObject("{\"errCode\":0,\"data\":null}"));
            Assert.True(result.isSuccess);
            Assert.False(result.isFinish);

            result.PraseJson(JsonMapper.ToObject(
                "{\"errCode\":0,\"data\":{\"compileResult\":1,\"compileError\":\"main.cpp:3:1: error: x\"," +
                "\"exePathList\":[{\"fileName\":\"a.cpp_bin\",\"path\":\"http://127.0.0.1/a\"}]}}"));
            Assert.True(result.isFinish);
            Assert.Equal(1, result.compileResult);
            Assert.Equal("main.cpp:3:1: error: x", result.compileError);
            Assert.Equal(1, result.GetFileCount());
            Assert.Equal("a.cpp_bin", result.GetFileName(0));
            Assert.Null(result.GetFileName(1));
        }

        [Fact]
        public void JudgeReplyIsReadAndItsCasesGroupedByGroupNumber()
        {
            CPPNewErrorInfo info = PythonSoftUtil.ParseCppNewOJResult(JsonMapper.ToObject(
                "{\"result\":-1,\"runResult\":0,\"totalScore\":40,\"timeCost\":\"12MS\",\"caseCount\":3,\"passCaseCount\":2," +
                "\"resultCases\":[{\"result\":0,\"groupNum\":2,\"groupScore\":30},{\"result\":-1,\"groupNum\":1,\"groupScore\":10}," +
                "{\"result\":0,\"groupNum\":2,\"groupScore\":30}]}"));

            Assert.Equal(PythonErrorType.OjError, info.errorType);
            Assert.Equal("12ms", info.timeCost);
            // The result popup shows one row a group, in group order, with the group's score.
            Assert.Equal(2, info.resultCaseGroup.Length);
            Assert.Equal(new float[] { 10 }, System.Array.ConvertAll(info.resultCaseGroup[0], c => c.groupScore));
            Assert.Equal(new float[] { 30, 30 }, System.Array.ConvertAll(info.resultCaseGroup[1], c => c.groupScore));
            Assert.Equal("Wrong Answer", PythonSoftUtil.GetNewResultShow(info.resultCaseGroup[0][0].result));
        }
    }
}
