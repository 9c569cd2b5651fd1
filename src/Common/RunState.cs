namespace Common
{
    /// <summary>
    /// Run state of a code screen's quick-input panel; the number is the page of its "runstate"
    /// controller (0 the run view, 1 the keypad shown while nothing runs).
    /// </summary>
    public enum RunState
    {
        start = 0,
        none = 1,
    }
}
