/*
 * Abstract base for queued web requests. It holds the URL, an optional JSON body, the HTTP method,
 * a request type, a timeout, an error-ignoring flag and a header map, all set through the
 * constructor and the Set methods. Equality and hashing depend on the URL plus the body's JSON
 * text, so two tasks with the same URL and body compare equal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using BestHTTP;
using VeryFS.Utilities.Async;
using LitJson;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public abstract class WebRequestTask : RequestTask
    {
        public enum Type
        {
            Request,
            Download,
            Head
        }

        protected string _url;
        protected JsonData _body;
        protected Type _type;
        protected string _method;
        protected bool _ignoreError;

        protected readonly Dictionary<string, string> mCachedHeaders = new Dictionary<string, string>(32);

        public string url { get { return _url; } }
        public bool ignoreError { get { return _ignoreError; } }
        public Action<UnityWebRequestTask> OnProgress;
        public abstract UInt64 downloadedBytes { get; }
        /// <summary>
        /// Stays at 10 unless SetTimeout receives a value other than float.MinValue.
        /// </summary>
        protected float _timeout = 10f;

        public WebRequestTask(object context, string url, JsonData json, string method = "") :
            base(context)
        {
            _url = url;
            _body = json;
            _method = method;
        }

        public void SetTimeout(float timeout)
        {
            // float.MinValue means the current timeout is kept.
            if (timeout == float.MinValue)
                return;

            _timeout = timeout;
        }

        public void SetType(Type t)
        {
            _type = t;
        }

        public void SetIgnoreError(bool ignoreError)
        {
            _ignoreError = ignoreError;
        }

        public void SetCommonHeader(string key, string value)
        {
            // A null or empty value deletes an existing header. If the key is absent, the empty
            // value is stored instead: SetCommonHeader("A", "") with no "A" leaves "A" mapped to
            // "".
            if (string.IsNullOrEmpty(value) && mCachedHeaders.ContainsKey(key))
            {
                mCachedHeaders.Remove(key);
            }
            else
            {
                mCachedHeaders[key] = value;
            }
        }

        public override bool Equals(object obj)
        {
            var task = obj as WebRequestTask;
            if (task != null)
            {
                var isEqual = task._url.Equals(_url);
                if (!isEqual)
                    return false;

                // Two null bodies are equal, and one null body is not. Two non-null bodies must
                // produce identical ToJson strings. Objects that are not a WebRequestTask fall
                // back to base equality.
                if (_body == null && task._body == null)
                    return true;

                if (_body != null && task._body != null)
                {
                    var jsonString = _body.ToJson();
                    var otherString = task._body.ToJson();

                    return jsonString.Equals(otherString);
                }

                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Uses the same parts as Equals (the URL hash XOR the body's JSON hash), so equal
            // tasks hash alike.
            int hash = _url.GetHashCode();
            if (_body != null)
            {
                hash ^= _body.ToJson().GetHashCode();
            }

            return hash;
        }
    }
}
