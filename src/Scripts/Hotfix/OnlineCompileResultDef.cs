/*
 * Integer compile result codes; the values from 1 to 6 have no name here.
 */
namespace Scripts.Hotfix
{
    public class OnlineCompileResultDef
    {
        public const int Compile_Result_Success = 0; // 编译通过
        public const int Compile_Result_Fail = 7; // 编译失败
        public const int Compile_Result_SystemFail = 8; // 编译系统异常
    }
}
