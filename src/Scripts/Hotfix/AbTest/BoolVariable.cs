namespace Scripts.Hotfix
{
    /// <summary>
    /// A yes/no value of an A/B experiment that is decided on the device.
    /// </summary>
    public class BoolVariable
    {
        /// <summary>The value of the group the learner is in.</summary>
        public bool Value;
    }
}
