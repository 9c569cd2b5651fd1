/*
 * Defines a scene function variable that adds up the time spent on every calculus board in a set
 * of course nodes. The node ids come from the variable's own name, which is the key followed by
 * underscore-separated ids. The ids are parsed once in the constructor and kept in nodeIds. Func
 * runs each time the variable is read. For each node it takes the live duration for the board
 * currently being learned, or otherwise the stored "ALlStayTime" value. Errors in either step are
 * logged and never thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class PreCalculBoardsStayTimeVar:FuncVar
    {
        /// <summary>
        /// Variable names start with this prefix. The remainder lists node ids, such as
        /// "..._NodeList_3_7".
        /// </summary>
        public const  string key = "var_out_PreCalculBoardsStayTime_NodeList_";
        CourseProxy courseProxy;

        /// <summary>
        /// Holds unique node ids in the order they appear in the name.
        /// </summary>
        private List<int> nodeIds= new List<int>();
        public PreCalculBoardsStayTimeVar(string name):base(name)
        {
            SetExport(false);
            this._func = Func;
            try
            {
                courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                // Replace strips every occurrence of the key. For example, key + "3_7_3" leaves
                // "3_7_3", which splits into "3", "7" and "3".
                var infoStr= name.Replace(key, "");
                var arr= infoStr.Split("_");
                for (int i = 0; i < arr.Length; i++)
                {
                    // Non-numeric parts and repeated ids are logged and skipped. For "3_7_3",
                    // nodeIds becomes [3, 7] and the second "3" is logged.
                    if (int.TryParse(arr[i],out int nodeId) && !nodeIds.Contains(nodeId))
                    {
                        nodeIds.Add(nodeId);
                    }
                    else
                    {
                        HotLog.Debug($"[MortonBranch]node with id {arr[i]} is not added to list!");
                    }

                }

               
            }
            catch (Exception err)
            {
                // If the proxy lookup or parsing throws, the object is still built. Any ids parsed
                // so far stay in the list.
                HotLog.Debug($"[MortonBranch]ctor error={err}");
            }
           
        }

        /// <summary>
        /// Sums the durations across all listed nodes. If any step throws, the partial sum reached
        /// so far is returned. If courseProxy was never set, this is 0.
        /// </summary>
        private Object Func()
        {
            var result = 0;
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i=0;i< nodeIds.Count;i++)
                {
                    var learningProxy = courseProxy.LearningProxy;
                    var nodeId = nodeIds[i];
                     var node = courseProxy.Player.Course.GetNodeById(nodeId);
                   // Nodes that are not found or have no scene add nothing to the total.
                   if (node == null || node.scene==null)
                   {
                       continue;
                   }
                   var calculs= node.scene.Find<SoCalculusBoard>();
                   // start marks the total before this node, so the logged figures are relative to
                   // the node.
                   var start = result;
                   stringBuilder.Append($"node[{nodeId}],calculus[");
                   for (int j=0;j< calculs.Length;j++)
                   {
                       var calculus = calculs[j];

                       // The board being learned right now has no final stored value yet. Its time
                       // is therefore computed live, and every other board uses the saved value.
                       if (calculus.id == courseProxy.LearningProxy.CurrentCalculusId)
                       {
                           result += courseProxy.LearningProxy.CalculateCalculusBoardDuration(true);
                       }
                       else
                       {
                           var integerInfo =
                               learningProxy.UnitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, calculus.id,
                                   "ALlStayTime", false);
                           result += integerInfo.value;
                       }
                       // Logs the running total within the node, not the board's own time. For
                       // boards worth 5 and 8, the log shows "a=5" and then "b=13".
                       stringBuilder.Append($"{calculus.id}={result-start}");
                       
                   }
                   stringBuilder.Append("] ");
                }
                HotLog.Debug($"[MortonBranch]{name} info = {stringBuilder}, value={result}");
            }
            catch (Exception err)
            {
                HotLog.Debug($"[MortonBranch]Func error={err}");
            }
            
            
            
            // The int total is boxed as Object for the function variable.
            return result;
        }
    }
}
