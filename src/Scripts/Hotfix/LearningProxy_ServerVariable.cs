/*
 * Defines the values the server holds for a learner's unit, kept by name in
 * UnitLearningInfo.serverVariables. The base value is read through a polymorphic property, and
 * ToString gives the text form of that value.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ServerVariable
    {
        /// <summary>
        /// A getter-only auto-property that is never assigned here, so the base class always yields
        /// null and subclasses override it.
        /// </summary>
        public virtual object value { get; }

        public override string ToString()
        {
            return $"{value}";
        }
    }
    /// <summary>
    /// The reported value is the percent; the duration fields and the percentDurations list give
    /// more detail.
    /// </summary>
    public class ServerLearningDurationPercent : ServerVariable
    {
        public int percent;
        public int lowPercent;
        public int highPercent;
        public long duration;
        public long lowDuration;
        public long highDuration;
        public List<PercentDuration> percentDurations = new List<PercentDuration>();

        public override object value => percent;


        public class PercentDuration
        {
            public int percent;
            public long duration;
        }

        /// <summary>
        /// Writes only the six scalar fields as a JSON object; percentDurations is left out.
        /// </summary>
        public override string ToString()
        {
            string s = new JsonData()
            {
                ["percent"] = percent,
                ["lowPercent"] = lowPercent,
                ["highPercent"] = highPercent,
                ["duration"] = duration,
                ["lowDuration"] = lowDuration,
                ["highDuration"] = highDuration
            }.ToJson();

            return s;
        }

        /// <summary>
        /// Lists the percents in the same order as GetDurationDetails lists the durations, so index
        /// i of both arrays belongs to the same entry.
        /// </summary>
        public JsonData GetPercentDetails()
        {
            JsonData jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);

            foreach (var percentDuration in percentDurations)
            {
                jsonData.Add(percentDuration.percent);
            }

            return jsonData;
        }

        public JsonData GetDurationDetails()
        {
            JsonData jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);

            foreach (var percentDuration in percentDurations)
            {
                jsonData.Add(percentDuration.duration);
            }

            return jsonData;
        }

    }

    public class NamedServerVariable : ServerVariable
    {
        public string name;
        public JsonData jsonValue;

        /// <summary>
        /// Unwraps a JSON scalar into its matching CLR type, checking int, then long, then double,
        /// then string, then bool; arrays and objects are returned as the JsonData itself.
        /// </summary>
        public override object value
        {
            get
            {
                if (jsonValue == null) return null;

                if (jsonValue.IsInt) return (int)jsonValue;
                if (jsonValue.IsLong) return (long)jsonValue;
                if (jsonValue.IsDouble) return (double)jsonValue;
                if (jsonValue.IsString) return (string)jsonValue;
                if (jsonValue.IsBoolean) return (bool)jsonValue;

                return jsonValue;
            }
        }
    }
}
