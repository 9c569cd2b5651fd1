/*
 * Turns the current question's answer into UTF-8 bytes and passes them to UploadFile with a .json
 * extension. A missing proxy, question or answer skips the upload. Because the method is async
 * void, callers cannot await it, and a failure is only logged here.
 */
using System;
using System.Text;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>Uploads the current question's answer text (in the background); empty answers upload nothing.</summary>
        public async void UploadCurStaffAnswer()
        {
            var question = CourseProxy?.CurQuestion;
            if (question == null || string.IsNullOrEmpty(question.answer))
            {
                return;
            }
            try
            {
                await UploadFile(".json", Encoding.UTF8.GetBytes(question.answer));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("UploadCurStaffAnswer exception {0}", e.ToString());
            }
        }
    }
}
