/*
 * Models a first-level protocol entry with its second-level protocol links, read from JSON.
 * MultiBodyInfo.Parse reads the top-level keys and builds one protocolInfo for each item of the
 * secondProtocols array. MemberData holds the same names as settable properties and counts as a
 * title when it carries a protocol name.
 */
using LitJson;
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class MultiBodyInfo
    {
        public int multiBodyId = 0;// 一级标题ID
        public List<protocolInfo> secondProtocols = null;// 中间数据
        public string multiBodyName = "";//二级标题名称
        public string protocolName = "";//收尾协议id
        public string protocolurl = "";//收尾协议url
        public int subjectId = -1;

        /// <summary>
        /// Leaves secondProtocols null, so Parse needs the list created before it meets a
        /// secondProtocols array.
        /// </summary>
        public MultiBodyInfo(string protocolName, string protocolurl)
        {
            this.protocolName = protocolName;
            this.protocolurl = protocolurl;
        }

        /// <summary>
        /// Only this constructor creates the secondProtocols list.
        /// </summary>
        public MultiBodyInfo() => secondProtocols = new List<protocolInfo>();


        /// <summary>
        /// Missing keys keep the current values, and protocolurl is never read here.
        /// </summary>
        public void Parse(JsonData data)
        {
            if (data == null)
                return;

            if (data.ContainsKey("multiBodyId"))
                int.TryParse(data["multiBodyId"].ToString(), out multiBodyId);
            if (data.ContainsKey("multiBodyName"))
                multiBodyName = data["multiBodyName"].ToString();
            if (data.ContainsKey("secondProtocols"))
            {
                JsonData mData = data["secondProtocols"];
                if (mData != null && mData.IsArray)
                {
                    // A new array replaces the list rather than adding to it, and a non-array
                    // value leaves the list unchanged.
                    secondProtocols.Clear();
                    for (int i = 0; i < mData.Count; i++)
                    {
                        protocolInfo info = new protocolInfo(mData[i]);
                        secondProtocols.Add(info);
                    }
                }
            }
            if (data.ContainsKey("protocolName"))
                protocolName = data["protocolName"].ToString();

            if (data.ContainsKey("subjectId"))
                int.TryParse(data["subjectId"].ToString(), out subjectId);
        }

    }

    /// <summary>
    /// Pairs a second-level protocol name with its URL; the setters are private, so only the
    /// constructors assign them.
    /// </summary>
    public class protocolInfo
    {
        private string secondProtocolName;
        private string secondProtocolUrl;
        public protocolInfo()
        {
        }

        public protocolInfo(JsonData data)
        {
            // Null data leaves both properties null.
            if (data == null)
                return;

            if (data.ContainsKey("secondProtocolName"))
                SecondProtocolName = data["secondProtocolName"].ToString();
            if (data.ContainsKey("secondProtocolUrl"))
                SecondProtocolUrl = data["secondProtocolUrl"].ToString();

        }
        public protocolInfo(string name, string url)
        {
            SecondProtocolName = name;
            SecondProtocolUrl = url;

        }

        public string SecondProtocolUrl { get => secondProtocolUrl; private set => secondProtocolUrl = value; }
        public string SecondProtocolName { get => secondProtocolName; private set => secondProtocolName = value; }
    }

    public class MemberData
    {
        private string secondProtocolName;
        private string secondProtocolUrl;
        private string protocolName;
        public int multiBodyId;//一级标题ID
        /// <summary>
        /// True when ProtocolName is non-empty; the second-level fields are not checked.
        /// </summary>
        public bool IsTitle
        {
            get
            {
                return !String.IsNullOrEmpty(ProtocolName);
            }
        }

        public string SecondProtocolName { get => secondProtocolName; set => secondProtocolName = value; }
        public string SecondProtocolUrl { get => secondProtocolUrl; set => secondProtocolUrl = value; }
        public string ProtocolName { get => protocolName; set => protocolName = value; }
    }
}
