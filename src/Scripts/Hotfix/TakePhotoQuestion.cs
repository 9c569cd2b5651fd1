/*
 * Declares two photo question templates and the answer they record. Both templates open the same
 * photo popup and differ only in the flag passed to it, and both restore a saved answer through
 * TakePhotoAnswer.FromJson. The answer holds a single URL, sent as a one-element array under the
 * "takePhoto" type and given as plain text for homework.
 */
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class TakePhotoTemplate : CustomQuestionTemplate
    {
        public const string TemplateName = "takephoto";

        public TakePhotoTemplate(IConfig config) : base(config)
        {
            
		}
        
        public override void ShowQuestionUI()
        {
            // Opens the photo popup with false as its argument; ReadingPhotoTemplate opens the
            // same popup with true.
            VeryFacade.Instance.ShowWindowAsync("PopupTakePhoto.Morton", new object[] { false }, true);
        }

        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            return TakePhotoAnswer.FromJson(answerJson);
        }
    }

    public class ReadingPhotoTemplate : CustomQuestionTemplate
    {
        public const string TemplateName = "readingphoto";

        public ReadingPhotoTemplate(IConfig config) : base(config)
        {

        }

        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            return TakePhotoAnswer.FromJson(answerJson);
        }

        public override void ShowQuestionUI()
        {
            VeryFacade.Instance.ShowWindowAsync("PopupTakePhoto.Morton", new object[] { true }, true);
        }
    }
    public class TakePhotoAnswer : BaseQuestionAnswer
    {
        protected override string AnswerType => "takePhoto";

        readonly string _url;

        /// <summary>
        /// Both templates produce answers with the same question type, "CUSTOM:takephoto",
        /// whichever of them built the answer.
        /// </summary>
        public TakePhotoAnswer(string url)
        {
            _url = url;
            _isRight = 2;
            _questionType = "CUSTOM:takephoto";
        }

        /// <summary>
        /// The answer data is a one-element array holding the URL, which is the shape FromJson
        /// reads back from "data".
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            JsonData res = new JsonData();
            res.SetJsonType(JsonType.Array);
            res.Add(_url);
            return res;
        }

        public override string ToHomework()
        {
            return _url;
		}

        /// <summary>
        /// The photo answer saved in <paramref name="answerJson"/>: its first "takePhoto" entry's
        /// URL; null when it holds none.
        /// </summary>
        public static TakePhotoAnswer FromJson(JsonData answerJson)
        {
            // Only the first entry of "answer" is checked; a missing key, a non-array or an empty
            // array gives null.
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var firstAnswer = answerJson["answer"][0];
                if (firstAnswer.ContainsKey("type") && (string)firstAnswer["type"] == "takePhoto" && firstAnswer.ContainsKey("data") &&
                    firstAnswer["data"].IsArray && firstAnswer["data"].Count > 0)
                {
                    return new TakePhotoAnswer(firstAnswer["data"][0].ToString());
                }
            }
            return null;
        }
	}
}
