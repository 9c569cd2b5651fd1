using System;
using UnityEngine.Networking;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One project to fetch (where from and what kind) and, once fetched, what came back: the
    /// request result, the raw bytes and the names of the project's JSON, SVG and zip files.
    /// </summary>
    public class kProject
    {
        public string Id;
        public string DataUrl;
        public KSourceType SourceType;

        public UnityWebRequest.Result Result;
        public byte[] Data;
        public string Json;
        public string Svg;
        public string Zip;
    }

    /// <summary>
    /// Where a project comes from. Server numbers are not known here; the members follow in the
    /// order the code names them.
    /// </summary>
    public enum KSourceType
    {
        ProductionLib,
        UserSaved,
    }
}
