/*
 * Plain data holders for a rule action: RuleActionBody carries a rule id, an action type, string
 * parameters and an ActionContext naming the user, class, group and node.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class ActionContext
    {
        public String nickname;

        public String userId;

        public String classId;

        public String groupId;
        
        public int nodeId;
    }


    public class RuleActionBody
    {
        public String type;

        public Dictionary<String, String> @params;

        public ActionContext ctx;

        public String ruleId;
    }
}
