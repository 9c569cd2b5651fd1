using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Rules that turn Python error text into learner tips for every replacement pass (each rule
    /// rewrites all its matches). They are the Python rules of <see cref="MicroPythonError"/>,
    /// since both interpreters word their errors alike; errorListEx holds rules tried before
    /// them and has none of its own yet.
    /// </summary>
    public static class SystemError
    {
        public static List<ErrorRegex> errorListEx = new List<ErrorRegex>();

        public static List<ErrorRegex> errorList => MicroPythonError.errorList;
    }
}
