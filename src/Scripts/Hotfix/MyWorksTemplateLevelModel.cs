/*
 * Parses a JSON array of templates, each with a nested list of levels, into the templates list.
 * Template.FromJson rebuilds its levels and gives each Level a back-reference to its Template, so
 * code holding a level can reach its template's ids. Being a Model, it can be stored in a parent
 * with Set and fetched with Get.
 */
using LitJson;
using System.Collections.Generic;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class MyWorksTemplateLevelModel : Model
    {
        public class Level
        {
            /// <summary>
            /// Set by Template.FromJson before the level's own fields are read; it stays null for a
            /// Level parsed on its own.
            /// </summary>
            public Template source;
            public string avatar;
            public string comments;
            public string description;
            public int grade;
            public int id;
            public int level;
            public string name;
            
            public void FromJson(JsonData json)
            {
                avatar = json.ReadString("avatar");
                comments = json.ReadString("comments");
                description = json.ReadString("description");
                grade = json.ReadInt("grade");
                id = json.ReadInt("id");
                level = json.ReadInt("level");
                name = json.ReadString("name");
            }
        }

        public class Template
        {
            public int ccid;
            public int courseGroup;
            public int phase;
            public int subjectId;
            public int templateId;
            public string templateName;
            public List<Level> levels = new List<Level>();
            
            public void FromJson(JsonData json)
            {
                // Read from the JSON key "courseCategoryId" but stored under the shorter field
                // name ccid.
                ccid = json.ReadInt("courseCategoryId");
                courseGroup = json.ReadInt("courseGroup");
                phase = json.ReadInt("phase");
                subjectId = json.ReadInt("subjectId");
                templateId = json.ReadInt("templateId");
                templateName = json.ReadString("templateName");
                
                // Cleared first so that calling FromJson again replaces the levels rather than
                // appending to them.
                levels.Clear();
                if(json.ContainsKey("levels"))
                {
                    var arr = json["levels"];
                    // An absent "levels" key leaves the list empty.
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var model = new Level();
                        model.source = this;
                        model.FromJson(arr[i]);
                        levels.Add(model);
                    }
                }
            }
        }

        public List<Template> templates = new List<Template>();

        public void FromJson(JsonData json)
        {
            // Cleared before the null check, so a null payload empties templates instead of
            // leaving old data behind.
            templates.Clear();
            
            if (json == null)
            {
                return;
            }
            
            // json is read as an array, and each element becomes one Template in order.
            for (int i = 0; i < json.Count; i++)
            {
                var model = new Template();
                model.FromJson(json[i]);
                templates.Add(model);
            }
        }
    }
}
