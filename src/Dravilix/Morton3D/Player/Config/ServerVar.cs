/*
 * Variables whose values come from learning data held by the course proxy rather than from local
 * writes. ServerVar looks up its own name in the current unit's serverVariables on every read,
 * falling back to 0, or "{}" for ToString. OtherUnitCourseVar takes a unit id and a real variable
 * name from a "Unit" segment in its own name. On its first read it finds that name once in that
 * unit's cached chapters and keeps the result. Both turn export off and make a fresh instance when
 * cloned.
 */
using Dravilix.Morton3D.Runtime;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
	/// <summary>
	/// 服务器变量
	/// 由服务器维护的变量，整个课堂使用全局唯一的变量，跨场景
	/// </summary>
	public class ServerVar : FuncVar
	{
		/// <summary>
		/// Retrieved once in the constructor. The null checks below cover the case where the proxy
		/// is missing.
		/// </summary>
		CourseProxy courseProxy;
		/// <summary>
		/// 全局变量类型的在多端同步时需要全局统一
		/// </summary>
		/// <param name="name"></param>
		public ServerVar(string name) : base(name)
		{
			SetExport(false);
			// Assigning _func makes FuncVar.value call Func on every read.
			_func = Func;
			courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
		}
		/// <summary>
		/// Clone makes a new variable under the new name; the lookup is by name, so it reads that
		/// name's server value.
		/// </summary>
		public override EventVar Clone(string newName)
		{
			return new ServerVar(newName);
		}

		public override string ToString()
		{
			if (courseProxy != null &&
				courseProxy.LearningProxy != null &&
				courseProxy.LearningProxy.UnitLearningInfo != null)
			{
                if (courseProxy.LearningProxy.UnitLearningInfo.serverVariables.ContainsKey(name))
				{
                    return courseProxy.LearningProxy.UnitLearningInfo.serverVariables[name].ToString();
				}
			} 
			// Returned when the proxy chain is missing or the variable is not in serverVariables.
			return "{}";
		}

        /// <summary>
        /// Looks the value up again on every read, so changes on the server side show immediately.
        /// A missing variable reads as 0.
        /// </summary>
        object Func()
        {
			if (courseProxy != null &&
				courseProxy.LearningProxy != null &&
				courseProxy.LearningProxy.UnitLearningInfo != null)
			{
                if (courseProxy.LearningProxy.UnitLearningInfo.serverVariables.ContainsKey(name))
				{
					return courseProxy.LearningProxy.UnitLearningInfo.serverVariables[name].value;
				}
			}
			return 0;
        }
    }

    /// <summary>
    /// 任务反馈页的其他单元任务变量
    /// 变量名带 Unit_{id}_ 前缀，指向另一个已完成的任务单元的教学内容
    /// 数据直接从 CourseLearningProxy.OtherUnitsLearningInfo 缓存中读取（后台已拉取）
    /// </summary>
    public class OtherUnitCourseVar : FuncVar
    {
        private readonly Scripts.Hotfix.Proxies.CourseProxy courseProxy;
        private readonly int _unitId;
        private readonly bool _live;
        /// <summary>去掉 unit prefix 后的真实变量名</summary>
        private readonly string _realName;
        /// <summary>
        /// Filled at most once by EnsureLoaded; it stays null when no stored variable matched.
        /// </summary>
        private EventVar _cached;
        /// <summary>
        /// Set before the lookup, so a miss is not retried and data cached later is not seen by
        /// this instance.
        /// </summary>
        private bool _loaded;

        public OtherUnitCourseVar(string name) : base(name)
        {
            SetExport(false);
            _func = Func;
            courseProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance
                .RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            // Parses unit id, live flag and real name once, at construction.
            _realName = ParseRealName(name, out _unitId, out _live);
        }

        public override EventVar Clone(string newName) => new OtherUnitCourseVar(newName);

        /// <summary>
        /// 从带 Unit_ 前缀的变量名中解析出 unitId、live 和真实变量名
        /// 例: "var_out_Unit_147_100026_123"              → unitId=147, live=false, realName="var_out_100026_123"
        /// 例: "var_out_live_Unit_147_chapter_2_interact_123" → unitId=147, live=true,  realName="var_out_chapter_2_interact_123"
        /// </summary>
        public static string ParseRealName(string varName, out int unitId, out bool live)
        {
            unitId = -1;
            live = false;
            if (string.IsNullOrEmpty(varName)) return varName;

            // A name without a "Unit" segment comes back unchanged with unitId -1. The loop stops
            // one before the last segment, so a trailing "Unit" with no id after it is not
            // matched.
            var parts = varName.Split('_');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (parts[i] == "Unit")
                {
                    // 检查前一段是否是 "live"
                    live = i >= 3 && parts[i - 1] == "live";
                    // A non-numeric id makes TryParse set 0, but the name is still rewritten.
                    int.TryParse(parts[i + 1], out unitId);
                    // Example: "var_out_Unit_147_100026_123" has "Unit" at index 2, so the
                    // segments from index 4 on, "100026_123", become "var_out_100026_123".
                    string remaining = string.Join("_", parts, i + 2, parts.Length - (i + 2));
                    return "var_out_" + remaining;
                }
            }
            return varName;
        }

        /// <summary>
        /// 判断一个变量名是否为其他单元变量，并返回 unitId
        /// </summary>
        public static bool TryParseUnitVar(string varName, out int unitId, out bool live)
        {
            ParseRealName(varName, out unitId, out live);
            // Only a positive id counts, so "Unit_0_x" or "Unit_abc_x" are not treated as
            // other-unit variables.
            return unitId > 0;
        }

        public override string ToString()
        {
            EnsureLoaded();
            // Reads "{}" when nothing was found, matching ServerVar.
            return _cached != null ? _cached.value.ToString() : "{}";
        }

        private object Func()
        {
            EnsureLoaded();
            // Reads 0 when nothing was found, matching ServerVar.
            return _cached != null ? _cached.value : 0;
        }

        private void EnsureLoaded()
        {
            if (_loaded) return;
            _loaded = true;

            if (courseProxy == null || courseProxy.LearningProxy == null)
                return;

            // A unit with no cached learning info leaves _cached null for good.
            if (!courseProxy.LearningProxy.OtherUnitsLearningInfo.TryGetValue(_unitId, out var info))
                return;

            // The first chapter with a variable of the real name wins. Its stored name, type and
            // value are turned into a new EventVar.
            foreach (var ch in info.chapters)
            {
                var stored = ch.eventVars.Find(x => x.name == _realName);
                if (stored != null)
                {
                    _cached = EventVar.CreateVar(stored.name, stored.type, stored.value);
                    return;
                }
            }
        }
    }
}
