namespace Scripts.Hotfix
{
    /// <summary>
    /// The local variables of the experiments that are decided on the device (the
    /// AbTestVariable.asset), one field per experiment, named like its
    /// <see cref="AppProxy.EABTestBatchType"/>.
    /// </summary>
    public class AbTestVariable
    {
    }
}
