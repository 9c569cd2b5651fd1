/*
 * Integer codes for online compile languages, grouped by family: C from 1 to 3, C++ from 4 to 7,
 * then one code each for Java, Python 2 and 3, JS, Mono, Ruby, Go and ArmCpp, up to 15.
 */
namespace Scripts.Hotfix
{
    public class OnlineCompileDef
    {
        public const int Compile_Lan_C90 = 1; // c90
        public const int Compile_Lan_C99 = 2; // c99
        public const int Compile_Lan_C11 = 3; // c11

        public const int Compile_Lan_Cpp98 = 4; // cpp98
        public const int Compile_Lan_Cpp11 = 5; // cpp11
        public const int Compile_Lan_Cpp14 = 6; // cpp14
        public const int Compile_Lan_Cpp17 = 7; // cpp17

        public const int Compile_Lan_Java = 8; // java

        public const int Compile_Lan_Python2 = 9; // python2
        public const int Compile_Lan_Python3 = 10; // python3

        public const int Compile_Lan_Js = 11; // js

        public const int Compile_Lan_Mono = 12; // mono

        public const int Compile_Lan_Ruby = 13; // ruby

        public const int Compile_Lan_Go = 14; // go

        public const int Compile_Lan_ArmCpp = 15; // armcpp

        /// <summary>
        /// This has the same value as Compile_Lan_C90, so asking for the default language gives
        /// C90.
        /// </summary>
        public const int Compile_Lan_Default = 1; // 获取编译器默认编译语言的值使用
    }
}
