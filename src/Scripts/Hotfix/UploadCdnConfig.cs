/*
 * Holds one upload target parsed from a gateway JSON entry: cloud id, https-prefixed cdn host,
 * bucket, domain list, temporary credentials and an absolute expiry time computed at parse time.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

namespace Scripts.Hotfix {
    public class UploadCdnConfig {
        public int cloudId;
        public string cdn;
        public string bucketName;
        public string tmpSecretId;
        public string tmpSecretKey;
        public string token;
        public long expirationUnix;
        public long expirationLeftTime;
        public string errmsg;

        public List<string> domains = new List<string>();
        public UploadCdnConfig(JsonData json) {
            try {
                cloudId = json.ReadInt("cloudId", 0);
                cdn = json.ReadString("cdn", "");
                // The prefix is added even when "cdn" is missing, leaving just the scheme.
                cdn = "https://" + cdn;
                bucketName = json.ReadString("bkt", "");
                JsonData domainList = json.Read("domains");
                if (domainList != null) {
                    foreach (var domainValue in domainList) {
                        domains.Add(domainValue.ToString());
                    }
                }
                tmpSecretId = json.ReadString("tmpSId", "");
                tmpSecretKey = json.ReadString("tmpSK", "");
                token = json.ReadString("tk", "");
                expirationLeftTime = json.ReadALong("expirationDuration", 0);
                // The server gives a duration, which is turned into an absolute time on the local
                // clock that GetUnExpriredConfig compares against.
                expirationUnix = TimeSource.UtcLoacalTime() + expirationLeftTime;
                errmsg = json.ReadString("errmsg", "");
            }
            catch (Exception e) {
                Debug.LogError($"TryParse UploadCdnCongig Exception: " + e);
            }
        }
    }
}
