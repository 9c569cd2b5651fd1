using System.Collections.Generic;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Runs on <see cref="HotEvents.EVENT_CALCULATE_HOSTADDRESS_COMMAND"/> (body: an address, or
    /// a list of addresses, whose requests failed): records the host of each for the network
    /// diagnosis, as <see cref="UtilityHelper.CalculateHostAddresses"/> does for a request that
    /// timed out.
    /// </summary>
    public class CalculateHostAddressCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            if (notification.Body is string url)
            {
                UtilityHelper.CalculateHostAddresses(url);
            }
            else if (notification.Body is IEnumerable<string> urls)
            {
                foreach (string each in urls)
                {
                    UtilityHelper.CalculateHostAddresses(each);
                }
            }
        }
    }
}
