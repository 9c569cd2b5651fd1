using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>Which attachment of a task an upload is.</summary>
    public enum FileKey
    {
        VideoBrand,
        Thumbnails
    }

    /// <summary>
    /// Status numbers of a profile task and of a work upload. (The server's numbers are not in the
    /// code; these are guesses in natural order, with 0 as success.)
    /// </summary>
    public static class TaskStatus
    {
        public const int CNT_STATUS_SUCC = 0;
        public const int DO = 1;
        public const int REPORTED = 2;
        public const int DONE = 3;
    }

    /// <summary>The task a profile gives the learner.</summary>
    public class ProfileTask
    {
        public int templateId;
    }

    /// <summary>
    /// The learner's current profile task: its attachments (a cover image and thumbnails), its
    /// report and its confirmation. Status goes DO, then REPORTED, then DONE.
    /// </summary>
    public class ProfileTaskProxy : VeryProxy
    {
        public const string NAME = "ProfileTaskProxy";

        public ProfileTask currentTask = new ProfileTask();

        /// <summary>The address of the last uploaded image (empty: none).</summary>
        public string uploadedUrl = string.Empty;

        /// <summary>The addresses of the uploaded thumbnails.</summary>
        public List<string> uploadedUrls = new List<string>();

        public int Status { get; private set; } = TaskStatus.DO;

        /// <summary>The code type given with the last report (-1: none).</summary>
        public int ReportedCodeType { get; private set; } = -1;

        public ProfileTaskProxy() : base(NAME)
        {
        }

        /// <summary>Uploads an image of the task; on success its address is <see cref="uploadedUrl"/>.</summary>
        public async FSTask UploadAttachmentImage(FileKey key, byte[] data)
        {
            string url = await Upload(key, data);
            if (!string.IsNullOrEmpty(url))
            {
                uploadedUrl = url;
            }
        }

        /// <summary>Uploads a thumbnail of the task; on success its address is added to <see cref="uploadedUrls"/>.</summary>
        public async FSTask UploadAttachmentThumbnails(FileKey key, byte[] data)
        {
            string url = await Upload(key, data);
            if (!string.IsNullOrEmpty(url))
            {
                uploadedUrls.Add(url);
            }
        }

        /// <summary>
        /// Reports the task with the code type of its IDE: the study report of the current
        /// question, or null when the task is not being done.
        /// </summary>
        public StudyReport Report(int codeType)
        {
            if (Status != TaskStatus.DO) return null;
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy == null || courseProxy.LearningProxy == null) return null;
            ReportedCodeType = codeType;
            Status = TaskStatus.REPORTED;
            return courseProxy.LearningProxy.StudyReportInProcess;
        }

        /// <summary>Confirms the task as done.</summary>
        public void Confirm()
        {
            Status = TaskStatus.DONE;
        }

        /// <summary>
        /// Sends an attachment (Base64) and returns the address the server answers with, or empty.
        /// (The request path is a guess: the route is nowhere in the code.)
        /// </summary>
        private static async FSTask<string> Upload(FileKey key, byte[] data)
        {
            if (data == null || data.Length == 0) return string.Empty;
            JsonData body = new JsonData();
            body["key"] = key.ToString();
            body["data"] = Convert.ToBase64String(data);
            string url = WebAPI.Instance.strHost + "/profile-task/v1/attachment";
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            return response ?? string.Empty;
        }
    }
}
