// Stand-in for the block IDE's Hetu.IDE.ErrorCodes (the block IDE is not here): why opening a
// project failed.
namespace Hetu.IDE
{
    /// <summary>Why opening a project failed (ProjectRunner.ErrorCode).</summary>
    public static class ErrorCodes
    {
        public const int None = 0;
        public const int NetworkError = 1;
        public const int IOException = 2;
        public const int ProjectFileError = 3;
    }
}
