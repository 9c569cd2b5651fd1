namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>Set when the next OJ task may start (the present one has its result).</summary>
        public bool CanStartOjNextTask { get; private set; }

        /// <summary>Marks that the next OJ task may start.</summary>
        public void CheckCanStartOjNextTask()
        {
            CanStartOjNextTask = true;
        }

        private string _lastCheckedCode;

        /// <summary>True when the code checked last was the same as the one checked before it.</summary>
        public bool IsSameCode { get; private set; }

        /// <summary>
        /// Compares <paramref name="code"/> with the code checked before (when the same-code check
        /// is on) and keeps it for the next check.
        /// </summary>
        public void CheckSameCode(string code)
        {
            IsSameCode = _checkSameCode && _lastCheckedCode != null && _lastCheckedCode == (code ?? string.Empty);
            _lastCheckedCode = code ?? string.Empty;
        }
    }
}
