/*
 * Builds an in-memory book from a reading question's config and opens the reading popup with it.
 * The constructor reads the "content" array, turning each entry into a page with a picture URL and
 * matching pairs of audio and lyric URLs. BookConfig and PageConfig hold the result, and
 * ShowQuestionUI passes the finished BookConfig to the popup. The question commits no answer, so
 * no draft is restored from JSON.
 */
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class AudioAndLyric
    {
        public string audioUrl;
        public string lyricUrl;
    }
    public class PageConfig
    {
        public string picture;
        public List<AudioAndLyric> audioAndLyrics = new List<AudioAndLyric>();
        public void AddAudioAndLyric(string audio,string lyric)
        {
            AudioAndLyric audioAndLyric = new AudioAndLyric();
            audioAndLyric.audioUrl = audio;
            audioAndLyric.lyricUrl = lyric;
            audioAndLyrics.Add(audioAndLyric);
        }

        /// <summary>
        /// Gives null for an index outside the list instead of throwing.
        /// </summary>
        public AudioAndLyric GetAudioAndLyric(int index)
        {
            if(index>=0&&index< audioAndLyrics.Count)
            {
                return audioAndLyrics[index];
            }

            return null;
        }
    }
    public class BookConfig
    {
        public List<PageConfig> pages = new List<PageConfig>();
        /// <summary>
        /// Null pages are skipped, so pages holds no null entries.
        /// </summary>
        public void AddPage(PageConfig page)
        {
            if(page!=null)   pages.Add(page);
        }
    }
    public class ReadingQuestionTemplate : CustomQuestionTemplate
    {
        public const string TemplateName = "readbook";

        BookConfig _oneBook = null;

        /// <summary>Reading a book commits no answer of its own, so there is no draft to restore.</summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            return null;
        }

        /// <summary>
        /// Any exception while reading the config is logged and leaves _oneBook null, so no partly
        /// built book is kept.
        /// </summary>
        public ReadingQuestionTemplate(IConfig config) : base(config)
        {
            _oneBook = null;
           
            if (config != null)
            {
                try
                {
                    IConfig[] content = config.ReadArray("content");
                    BookConfig oneBook = new BookConfig();
                    foreach (var cc in content)
                    {
                        PageConfig pageConfig = new PageConfig();
                        var picAck = cc.Read("picture");
                        if (picAck != null)
                        {
                            string suffix = picAck.ReadString("suffix");
                            string httpPre = picAck.ReadString("httpPre");
                            string relativePath = picAck.ReadString("relativePath");
                            // Each URL is the prefix, relative path and suffix joined in that
                            // order; the same rule is used for the audio and lyric files.
                            pageConfig.picture = httpPre + relativePath + suffix;
                        }
                        IConfig[] audioAck = cc.ReadArray("audios");

                        var lrcFileAck = cc.ReadArray("lrcFiles");

                        // Audio and lyric files are paired by index, so when the counts differ the
                        // whole page is skipped, picture included.
                        if(audioAck.Length!=lrcFileAck.Length)
                        {
                            Debug.LogErrorFormat("audio and lrcFile length isn't equal {0}, {1}", audioAck.Length, lrcFileAck.Length);
                            continue;
                        }

                        for(int i=0;i< audioAck.Length;i++)
                        {
                            var audioConfig = audioAck[i].Read("audio");
                            var lrcFile = lrcFileAck[i].Read("lrcFile");
                            string suffix = audioConfig.ReadString("suffix");
                            string httpPre = audioConfig.ReadString("httpPre");
                            string relativePath = audioConfig.ReadString("relativePath");
                            string audioUrl = httpPre + relativePath + suffix;

                            suffix = lrcFile.ReadString("suffix");
                            httpPre = lrcFile.ReadString("httpPre");
                            relativePath = lrcFile.ReadString("relativePath");
                            string lrcUrl = httpPre + relativePath + suffix;

                            pageConfig.AddAudioAndLyric(audioUrl, lrcUrl);

                            OnlineRes oRes = new OnlineRes(lrcFile, false);
                        }
                        oneBook.AddPage(pageConfig);
                    }
                    _oneBook = oneBook;
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("ReadingQuestionTemplate exception : {0}", e.ToString());
                }
            }
            else
            {
                Debug.LogError("ReadingQuestionTemplate config is null");
            }
        }

        /// <summary>
        /// Passes the book as the popup's only argument; it is null if the constructor failed or
        /// had no config.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            VeryFacade.Instance.ShowWindowAsync("PopupReading.Morton", new object[] { _oneBook }, true);
        }
    }
}
