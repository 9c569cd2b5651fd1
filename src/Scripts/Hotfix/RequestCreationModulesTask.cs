/*
 * Completes after a fixed delay without making any request: OnStart waits 500 milliseconds and
 * then reports Finished, or logs the exception and reports Failed if the wait throws.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 创作积木请求
    /// </summary>
    internal class RequestCreationModulesTask : ViewRequestTask
    {
        public RequestCreationModulesTask( ) : base()
        {
           
        }

        protected override async FSTask OnStart()
        {
            try
            {
                await FSTask.Delay(500);
                Finished();
            }
            catch (System.Exception e)
            {
                Error($"{e}");
                Failed();
            }
        }
    }
}
