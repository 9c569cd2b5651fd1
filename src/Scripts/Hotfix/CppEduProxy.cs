using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds the tips of the C++ compile errors by their code, as the C++ lessons register them.
    /// </summary>
    public class CppEduProxy
    {
        /// <summary>The one instance.</summary>
        public static readonly CppEduProxy Instance = new CppEduProxy();

        private readonly Dictionary<string, CompileError> _compileErrors = new Dictionary<string, CompileError>();

        /// <summary>
        /// The compile error of <paramref name="code"/>; one with empty tips when none is registered.
        /// </summary>
        public CompileError GetCompileError(string code)
        {
            CompileError error;
            if (code != null && _compileErrors.TryGetValue(code, out error))
            {
                return error;
            }
            return new CompileError { Code = code };
        }
    }
}
