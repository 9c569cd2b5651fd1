/*
 * Turns code-question content into lists of MixElement items that carry UBB-style markup, and
 * fills FairyGUI list items for homework comments. GetCodeMixElements parses a JSON array of
 * picture, text, audio and video entries. It hands rich text to CheckTextType, which maps each
 * HTML paragraph to a styled text element by its CSS class. GetCodeOJMixElements builds a fixed
 * run of themed texts from a CodeCommonInfo. RenderMixViewElements and CheckAudioMixElementExist
 * cut duplicate audio and video from a list in place and set autoplay flags. The comment renderers
 * store each remark on its list item so that click handlers can read it back from the sender's
 * parent.
 */
namespace Dravilix.Morton3D.Player
{
    using FairyGUI;
    using FairyGUI.Utils;
    using LitJson;
    using Scripts.Hotfix;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Framework.Utility;

    public class QuestionRenderHelper
    {
        /// <summary>
        /// These are class attributes as they appear in the HTML strings. The title, bold and
        /// highlight constants are matched and then stripped from the text. textFontBgColorType
        /// also serves as a template for building the preset background-colour class names.
        /// </summary>
        const string textTitleType = @"class=""taskTarget_title""";
        const string textBoldType = @"class=""taskTarget_bold""";
        const string textHighLightType = @"class=""taskTarget_highLight""";
        const string textFontColorType = @"class=""taskTarget_fontColor""";
        const string textFontBgColorType = @"class=""taskTarget_fontBackgroundColor""";

        /// <summary>
        /// This is the preset foreground palette. Its keys match strBgToColorStr, so a matched
        /// background class such as Blue also gives the text colour #1E7DFF.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> strToColorStr = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Red", "#FA5000" },
            { "Green", "#08AF24" },
            { "Blue", "#1E7DFF" },
            { "Gray", "#888888" },
            { "Orange", "#FF8A00" }
        };
        /// <summary>
        /// This is the preset background palette. The colour name is looked up from a class like
        /// taskTarget_fontBackgroundColorBlue.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> strBgToColorStr = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Red", "#FFE4D7" },
            { "Green", "#CCF9D4" },
            { "Blue", "#DFECFF" },
            { "Gray", "#E7E7E7" },
            { "Orange", "#FFEEDA" }
        };

        /// <summary>
        /// Wraps text in white for dark themes and black otherwise, so that plain text stays
        /// visible on either background.
        /// </summary>
        static string CheckThemeColor(string sourceStr, bool isDark)
        {
            string result = sourceStr;
            // Only the exact token "[color]" skips the wrap. Text holding "[color=#FA5000]" gets
            // an extra outer colour tag, and its inner tag then takes effect inside it.
            if (!sourceStr.Contains("[color]"))
            {
                if (isDark)
                {
                    result = "[color=#FFFFFF]" + sourceStr + "[/color]";
                }
                else
                {
                    result = "[color=#000000]" + sourceStr + "[/color]";
                }
            }

            return result;
        }

        /// <summary>
        /// 替换预处理
        /// </summary>
        /// <param name="sourceStr"></param>
        /// <returns></returns>
        static string ReplaceHtmlToUbb(string sourceStr)
        {
            // Converts the five preset foreground span classes into UBB colour tags with the same
            // hex values as strToColorStr.
            string result = sourceStr;

            result = result.Replace(@"<span class=""taskTarget_fontColorRed"">", "[color=#FA5000]");
            result = result.Replace(@"<span class=""taskTarget_fontColorBlue"">", "[color=#1E7DFF]");
            result = result.Replace(@"<span class=""taskTarget_fontColorOrange"">", "[color=#FF8A00]");
            result = result.Replace(@"<span class=""taskTarget_fontColorGreen"">", "[color=#08AF24]");
            result = result.Replace(@"<span class=""taskTarget_fontColorGray"">", "[color=#888888]");
            // Every closing span becomes [/color], including spans whose opening tag was not one
            // of the five converted above.
            result = result.Replace(@"</span>", "[/color]");
            return result;
        }

        /// <summary>
        /// 渲染题目内容
        /// </summary>
        /// <param name="imgTxtMixViewControl"></param>
        /// <param name="sourceMixElements"></param>
        public static void RenderMixViewElements(QuestionImgTxtMixViewControl imgTxtMixViewControl, List<MixElement> sourceMixElements, bool autoAudioPlay = false)
        {
            // A null or empty list returns before the view is initialised, so Init is not called
            // in that case.
            if (sourceMixElements == null || sourceMixElements.Count == 0) { return; }
            MixElement firstAudio = null;
            MixElement firstVideo = null;

            // Images and audio clear this flag, but video does not, so a lone video among text and
            // code still counts as text-and-code only.
            bool isTxtAndCodeTypeOnly = true;
            bool isTxtTypeOnly = true;
            for (int i = 0; i < sourceMixElements.Count; i++)
            {
                MixElement element = sourceMixElements[i];
                if (element.infoType == EImgTxtElementType.Img)
                {
                    isTxtAndCodeTypeOnly = false;
                }
                else
                {
                    if (element.infoType == EImgTxtElementType.Audio)
                    {
                        isTxtAndCodeTypeOnly = false;
                        // The first audio stays in place and later audio elements are removed,
                        // just as the first video stays in place and later videos are removed.
                        if (firstAudio == null)
                            firstAudio = element;
                        else
                        {
                            // Stepping i back after RemoveAt keeps the loop from skipping the
                            // element that shifts into this slot. The caller's list is changed in
                            // place.
                            sourceMixElements.RemoveAt(i);
                            i--;
                        }
                    }
                    else if (element.infoType == EImgTxtElementType.Video)
                    {
                        if (firstVideo == null)
                            firstVideo = element;
                        else
                        {
                            sourceMixElements.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // This type check still runs for a removed duplicate, because element keeps its
                // reference after removal.
                if (element.infoType != EImgTxtElementType.Txt && element.infoType != EImgTxtElementType.Code)
                    isTxtTypeOnly = false;
            }

            //如果有视频
            if (firstVideo != null)
            {
                // For [Txt, Video, Video, Audio], the second video is removed and the audio clears
                // the flag, so the kept video does not autoplay.
                firstVideo.autoPlay = isTxtAndCodeTypeOnly;
            }
            if (firstAudio != null)
            {
                firstAudio.autoPlay = autoAudioPlay;
            }
            // The image-size callback and the autoplay flags are all set before Init is called on
            // the view control.
            imgTxtMixViewControl.IsImgShowMax = () => true;
            imgTxtMixViewControl.Init();
        }

        /// <summary>
        /// Pulls every audio element out of the list and returns only the first one. Later videos
        /// are dropped, and the list is re-sorted by sequence, all in place.
        /// </summary>
        public static List<MixElement> CheckAudioMixElementExist(ref List<MixElement> mixElements)
        {
            MixElement firstAudio = null;
            MixElement firstVideo = null;
            for (int i = 0; i < mixElements.Count; i++)
            {
                if (mixElements[i].infoType == EImgTxtElementType.Audio)
                {
                    if (firstAudio == null)
                    {
                        firstAudio = mixElements[i];
                        // The first audio is removed from the list too, so the caller gets it only
                        // through the returned list.
                        mixElements.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        mixElements.RemoveAt(i);
                        i--;
                    }
                }
                else if (mixElements[i].infoType == EImgTxtElementType.Video)
                {
                    if (firstVideo == null)
                    {
                        firstVideo = mixElements[i];
                    }
                    else
                    {
                        mixElements.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (firstAudio != null)
            {
                firstAudio.autoPlay = true;
            }
            // For [Audio 0, Txt 1, Audio 2, Video 3], the list becomes [Txt 1, Video 3] and the
            // method returns [Audio 0] with autoPlay set.
            mixElements.Sort((x, y) => x.sequence.CompareTo(y.sequence));
            // Null, not an empty list, signals that no audio was found.
            return firstAudio != null ? new List<MixElement>() { firstAudio } : null;
        }

        /// <summary>
        /// 通用hs转化unity格式
        /// </summary>
        /// <param name="dark"></param>
        /// <param name="pythonContent"></param>
        /// <param name="isOnlySingleAudioAndVideo"></param>
        /// <returns></returns>
        public static List<MixElement> GetCodeMixElements(bool dark, string pythonContent, bool isOnlySingleAudioAndVideo = true)
        {
            // The content is expected to be a JSON array whose entries each carry key and value
            // fields.
            var pythonJson = JsonMapper.ToObject(pythonContent);
            var mixElements = new List<MixElement>();
            int index = 0;
            bool hasAudio = false;
            bool hasVideo = false;
            for (int i = 0; i < pythonJson.Count; i++)
            {
                // The name field is read but not used below.
                string key = pythonJson[i].ReadString("key");
                string name = pythonJson[i].ReadString("name");
                string value = pythonJson[i].ReadString("value");
                bool autoPlay = false;
                if (pythonJson[i].ContainsKey("autoPlay"))
                {
                    autoPlay = pythonJson[i].ReadBool("autoPlay");
                }
                if (key == "picture")
                {
                    // Protocol-relative CDN links get https: in front so the loader receives a
                    // full URL.
                    if (value.StartsWith("//cdn"))
                    {
                        value = "https:" + value;
                    }
                    mixElements.Add(new MixElement(EImgTxtElementType.Img, index++, value, false));
                }
                else if (key == "text")
                {
                    // The running index is passed by value, so increments inside CheckTextType do
                    // not come back here.
                    var textElements = CheckTextType(pythonJson[i], index, dark);

                    if (textElements.Count == 0)
                    {
                        var normalTxt = new MixElementTxt(EImgTxtElementType.Txt, index++, CheckThemeColor(value, dark), fSize: 26, lineSpacing: 5);
                        mixElements.Add(normalTxt);
                    }
                    else
                    {
                        // The index is advanced by the number of elements returned so that
                        // sequence numbers stay consecutive. For example, from index 3, two
                        // returned elements take 3 and 4, and index becomes 5.
                        index += textElements.Count;
                        mixElements.AddRange(textElements);
                    }
                }
                else if (key == "audio")
                {
                    // When the flag is false, every audio entry is kept. Otherwise only the first
                    // is kept, and later ones add nothing and consume no index.
                    if (!isOnlySingleAudioAndVideo)
                    {
                        mixElements.Add(new MixElement(EImgTxtElementType.Audio, index++, value, autoPlay));
                    }
                    else
                    {
                        if (!hasAudio)
                        {
                            mixElements.Add(new MixElement(EImgTxtElementType.Audio, index++, value, autoPlay));
                            hasAudio = true;
                        }
                    }
                }
                else if (key == "video")
                {
                    if (!isOnlySingleAudioAndVideo)
                    {
                        // Video elements built here always start with autoPlay false, whatever the
                        // JSON says. The JSON autoPlay value is used only for audio.
                        mixElements.Add(new MixElement(EImgTxtElementType.Video, index++, value, false));
                    }
                    else
                    {
                        if (!hasVideo)
                        {
                            mixElements.Add(new MixElement(EImgTxtElementType.Video, index++, value, false));
                            hasVideo = true;
                        }
                    }
                }
            }
            return mixElements;
        }

        /// <summary>
        /// Builds elements in a fixed order: optional description, input text, output text, each
        /// sample input/output pair, then time and memory.
        /// </summary>
        public static List<MixElement> GetCodeOJMixElements(bool isDark, CodeCommonInfo codeComminInfo)
        {
            var mixElements = new List<MixElement>();

            int index = 0;

            // Only the description is optional. With a description and two samples, the sequences
            // run 0 for the description, 1–2 for input and output, 3–6 for the samples and 7 for
            // time and memory.
            if (!string.IsNullOrEmpty(codeComminInfo.description))
            {
                var txt = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(codeComminInfo.description, isDark), EMultiTxtElementType.ColorText);
                txt.fontSize = 24;
                mixElements.Add(txt);
            }

            // Every element after the description gets fontSize 0, while the description uses 24.
            var title = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(codeComminInfo.inputText, isDark), EMultiTxtElementType.ColorText);
            title.fontSize = 0;
            mixElements.Add(title);

            title = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(codeComminInfo.outputText, isDark), EMultiTxtElementType.ColorText);
            title.fontSize = 0;
            mixElements.Add(title);

            // outputSampleText is indexed with the same i, so it must have at least as many
            // entries as inputSampleText or the loop throws.
            for (int i = 0; i < codeComminInfo.inputSampleText.Count; i++)
            {
                title = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(codeComminInfo.inputSampleText[i], isDark), EMultiTxtElementType.ColorText);
                title.fontSize = 0;
                mixElements.Add(title);

                title = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(codeComminInfo.outputSampleText[i], isDark), EMultiTxtElementType.ColorText);
                title.fontSize = 0;
                mixElements.Add(title);
            }

            title = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(codeComminInfo.userTmeAndMemory, isDark), EMultiTxtElementType.ColorText);
            title.fontSize = 0;
            mixElements.Add(title);

            return mixElements;
        }

        /// <summary>
        /// Unlike CheckThemeColor, this always adds the outer colour tag, even if the text already
        /// has colour markup.
        /// </summary>
        static string SetTextTheme(string text, bool isDark)
        {
            string result = text;

            if (isDark)
            {
                result = "[color=#FFFFFF]" + result + "[/color]";
            }
            else
            {
                result = "[color=#000000]" + result + "[/color]";
            }

            return result;
        }

        /// <summary>
        /// Reads jd.data.html as an array of paragraph strings and turns each into one or more text
        /// elements, styled by the first class that matches. It returns an empty list when data or
        /// html is absent, and the caller then falls back to plain text.
        /// </summary>
        static List<MixElement> CheckTextType(JsonData jd, int index, bool isDark = false)
        {
            List<MixElement> elements = new List<MixElement>();
            if (jd.ContainsKey("data"))
            {
                if (jd["data"].ContainsKey("html"))
                {

                    var html = jd["data"]["html"];
                    if (html != null)
                    {

                        for (int i = 0; i < html.Count; i++)
                        {
                            // The closing paragraph tag is removed before splitting so it does not
                            // end up in any piece.
                            string typeStr = html[i].ToString().Replace("</p>", "");
                            string[] allTxt = CodeCommonMission.HightLightMarkConvert(typeStr);
                            // With more than one piece, each piece is processed on its own. With
                            // one piece, the whole paragraph string is processed rather than
                            // allTxt[0].
                            if (allTxt.Length > 1)
                            {
                                foreach (var txt in allTxt)
                                {
                                    typeStr = txt;
                                    // The parsed UBB result is used only to skip pieces that
                                    // render as empty. The unparsed piece is what gets converted.
                                    string newTxt = UBBParser.inst.Parse(typeStr);
                                    if (string.IsNullOrEmpty(newTxt))
                                    {
                                        continue;
                                    }
                                    CheckTargetTitle();
                                }
                            }
                            else
                            {
                                CheckTargetTitle();
                            }

                            // This local function reads and rewrites the captured typeStr, and
                            // adds to elements with the shared index. Every element from every
                            // paragraph therefore gets the next sequence number.
                            void CheckTargetTitle()
                            {
                                typeStr = CodeCommonMission.ReplaceTaskTargetTitle(typeStr);
                                typeStr = CodeCommonMission.RGBConvert(typeStr);
                                typeStr = CodeCommonMission.TextBoldConvert(typeStr);
                                typeStr = CodeCommonMission.ReplaceBackGroundColorToHightLight(typeStr);
                                typeStr = CodeCommonMission.ReplaceTaskTarget_FrontColor(typeStr);
                                // Newlines are dropped from every paragraph but the last, so line
                                // breaks there come only from explicit <br> tags in the background
                                // branch.
                                if (i != html.Count - 1)
                                    typeStr = typeStr.Replace("\n", "");
                                string _bColor = null; //custom highLight color
                                string _fColor = null; //custom hilight frontColor
                                // These checks run in order and the first match wins. A paragraph
                                // holding both a title class and a colour class is styled only as
                                // a title.
                                if (typeStr.Contains(textTitleType))
                                {
                                    MixElementMultiTypeText t = new MixElementMultiTypeText(EImgTxtElementType.Txt, index++, "[b]" + CheckThemeColor(typeStr.Replace(textTitleType, ""), isDark) + "[/b]", EMultiTxtElementType.ColorText);
                                    t.fontSize = 28;
                                    elements.Add(t);
                                }

                                else if (typeStr.Contains(textBoldType))
                                {
                                    MixElementMultiTypeText t = new MixElementMultiTypeText(EImgTxtElementType.Txt, index++, "[b]" + CheckThemeColor(typeStr.Replace(textBoldType, ""), isDark) + "[/b]", EMultiTxtElementType.ColorText);
                                    t.fontSize = 24;
                                    elements.Add(t);
                                }

                                else if (typeStr.Contains(textHighLightType))
                                {
                                    // Highlight text gets no theme colour wrap, and any leftover
                                    // </p> is removed again after the conversions above.
                                    MixElementMultiTypeText t = new MixElementMultiTypeText(EImgTxtElementType.Txt, index++, typeStr.Replace(textHighLightType, "").Replace("</p>", ""), EMultiTxtElementType.HightLight);
                                    t.fontSize = 28;
                                    elements.Add(t);
                                }
                                else if (typeStr.Contains("taskTarget_fontColor"))
                                {
                                    // _color is never assigned here, so fontColor stays null and
                                    // the colour comes only from the UBB tags added by
                                    // ReplaceHtmlToUbb.
                                    string _color = null;

                                    typeStr = ReplaceHtmlToUbb(typeStr);

                                    MixElementMultiTypeText t = new MixElementMultiTypeText(EImgTxtElementType.Txt, index++, typeStr, EMultiTxtElementType.ColorText);
                                    t.fontColor = _color;
                                    t.fontSize = 24;
                                    elements.Add(t);
                                }
                                else if (typeStr.Contains("taskTarget_fontBackgroundColor"))
                                {
                                    // Preset classes take their colours from the palettes, and the
                                    // _Custom class takes them from RGB values embedded in the
                                    // text.
                                    string _color = null; //preset highLight color
                                    string colorStr = string.Empty;
                                    if (!typeStr.Contains("taskTarget_fontBackgroundColor_Custom"))
                                    {
                                        foreach (var item in strBgToColorStr)
                                        {
                                            // Inserts the palette name after Color in the class
                                            // template. Red gives
                                            // class="taskTarget_fontBackgroundColorRed", and the
                                            // first matching name stops the search.
                                            string bgString = textFontBgColorType.Replace("Color", "Color" + item.Key);
                                            if (typeStr.Contains(bgString))
                                            {
                                                colorStr = item.Key;
                                                _color = item.Value;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The first two values are read as background then
                                        // foreground. With fewer than two, both stay null.
                                        List<string> dataList = CodeCommonMission.GetCustomRGBValue(typeStr);
                                        if (dataList.Count >= 2)
                                        {
                                            _bColor = dataList[0];
                                            _fColor = dataList[1];
                                        }
                                    }

                                    typeStr = typeStr.Replace("<br>", "\n").Replace("&nbsp;", " ");
                                    // After <br> and &nbsp; are converted, the non-greedy pattern
                                    // strips every remaining tag one at a time, leaving plain
                                    // text.
                                    typeStr = Regex.Replace(typeStr, "<.*?>", string.Empty);
                                    // Each line becomes its own background-coloured element, so a
                                    // paragraph with two <br> tags yields three elements.
                                    string[] lines = typeStr.Split("\n");
                                    foreach (var line in lines)
                                    {
                                        var t = new MixElementMultiTypeText(EImgTxtElementType.Txt, index++, line, EMultiTxtElementType.BackgroundColorText);
                                        // A custom background takes priority over the preset one.
                                        // The parse result is ignored, so the colour field keeps
                                        // whatever TryParseHtmlString left in it.
                                        ColorUtility.TryParseHtmlString(_bColor != null ? _bColor : _color, out t.txtBgColor);
                                        t.fontSize = 24;
                                        // If no preset matched, colorStr is still empty and the
                                        // palette lookup fails, leaving fontColor null unless a
                                        // custom foreground was found.
                                        t.fontColor = _fColor != null ? _fColor : (strToColorStr.TryGetValue(colorStr, out var presetFColor) ? presetFColor : null);
                                        elements.Add(t);
                                    }
                                }
                                else
                                {
                                    // Text with no recognised class gets the theme colour wrap at
                                    // the default size of 24.
                                    var t = new MixElementMultiTypeText(EImgTxtElementType.Txt, index++, CheckThemeColor(typeStr, isDark), EMultiTxtElementType.ColorText);
                                    t.fontSize = 24;
                                    elements.Add(t);
                                }

                            }
                        }
                    }
                }
            }


            return elements;
        }

        /// <summary>
        /// Fills an image-comment list item with the avatar and a local thumbnail, and wires both
        /// the button and the image itself to open the full-size view.
        /// </summary>
        public static void RenderImage(AppProxy appProxy, MyWorkShowData myWorkShowData, GObject obj, MyWorkRemarkData data, string headUrl)
        {
            GComponent gc = obj as GComponent; //item的预制MyOpusRemarkPic_Local

            LoadHead(gc, headUrl);

            gc.data = data; // 通过item的data属性挟带对应的评论Item数据

            GLoader imageLoader = gc.GetChild("image_loader").asLoader;
            string imageName = UtilityHelper.GetOssUrlFileName(data.content);

            string sdpath = Application.persistentDataPath + "/webmywork/Images/thumb/";
            string url1 = sdpath + imageName;
            url1 = "file://" + url1;
            // The texture is assigned in the callback, so the loader stays empty until loading
            // finishes.
            WebRequestUtil.LoadTexture2D(url1, (texture) =>
            {
                imageLoader.texture = new NTexture(texture);
            });

            var photoView_btn = gc.GetChild("btn_get_more_image");
            // Set replaces any handler from an earlier render of the same object. Both targets are
            // direct children of gc, so the sender's parent is the item that holds the remark
            // data.
            photoView_btn.asButton.onClick.Set((EventContext context) => { ShowImage(appProxy, myWorkShowData, (context.sender as GObject).parent.asCom); });
            imageLoader.onClick.Set((EventContext context) => { ShowImage(appProxy, myWorkShowData, (context.sender as GObject).parent.asCom); });

        }
        /// <summary>
        /// Reads the remark back from the item's data field, records a click event, and opens the
        /// image popup on the full-size local file.
        /// </summary>
        private static void ShowImage(AppProxy appProxy, MyWorkShowData myWorkShowData, GComponent item)
        {

            MyWorkRemarkData data = item.data as MyWorkRemarkData;

            string imageName = UtilityHelper.GetOssUrlFileName(data.content);

            // The full-size file sits one folder above the thumb folder that RenderImage loads
            // from, and is found by the same file name.
            string newpath = Application.persistentDataPath + "/webmywork/Images/" + imageName;

            appProxy.TrackSensorsEvent("u3d_viewHomework_commentImage_click", new JsonData()
            {
                ["totalNum"] = data.resCount,
                ["thisNum"] = data.resIndex,
                ["content"] = data.content,
                ["length"] = data.length,
                ["page"] = "myHomeworkPage",
                ["homeworkID"] = myWorkShowData.id,
            });

            // The popup receives only the local path, so the image must already exist there.
            ImageMsgBody newmsg = new ImageMsgBody();
            newmsg.localUrl = newpath;
            VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { newmsg }, true);
        }

        /// <summary>
        /// 头像url
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="headUrl"></param>
        private static void LoadHead(GComponent gc, string headUrl)
        {
            // Exactly one of default_head and head_loader is visible, chosen by whether headUrl
            // has any non-whitespace text.
            GComponent headCom = gc.GetChild("head_com").asCom;

            bool isDefault = string.IsNullOrWhiteSpace(headUrl);
            headCom.GetChild("default_head").visible = isDefault;
            GLoader content = headCom.GetChild("head_loader").asLoader;

            content.visible = !isDefault;
            if (!isDefault)
            {
                headCom.GetChild("head_loader").asLoader.url = headUrl;
            }
        }

        /// <summary>
        /// Fills a text-comment list item, swapping the default remark marker for the app's default
        /// remark text before display.
        /// </summary>
        public static void RenderText(AppProxy appProxy, MyWorkShowData myWorkShowData, GList remark_list, GObject obj, MyWorkRemarkData data, string headUrl)
        {
            GComponent item = obj as GComponent;

            LoadHead(item, headUrl);
            item.data = data; // 通过item的data属性挟带对应的评论Item数据
            GRichTextField msg = item.GetChild("msg").asRichTextField;
            msg.autoSize = AutoSizeType.Both;

            // Content equal to DefaultOpusRemarkData is shown as DefaultRemarkData, and any other
            // content is shown unchanged.
            string txt = data.content == appProxy.DefaultOpusRemarkData ? appProxy.DefaultRemarkData : data.content;

            msg.text = txt;

            GImage bg = item.GetChild("chat_bg").asImage;

            // fold is measured after the text is set with autoSize Both, so it is true once the
            // rendered text reaches 130 pixels high.
            int hMax = 130;
            bool fold = msg.height >= hMax;
            if (data.isFold)
            {
                if (fold)
                {
                    msg.autoSize = AutoSizeType.Both;
                }
            }
            else
            {
                msg.autoSize = AutoSizeType.Both;
            }
        }
        /// <summary>
        /// Fills a voice-comment list item with the clip length and a marker, and forwards clicks
        /// on its background to the caller's handler.
        /// </summary>
        public static void RenderVoice(AppProxy appProxy, MyWorkShowData myWorkShowData, GObject obj, MyWorkRemarkData data, string headUrl, Action<EventContext> videoClickEvent)
        {
            GComponent item = obj as GComponent;

            LoadHead(item, headUrl);

            item.data = data; // 通过item的data属性挟带对应的评论Item数据

            // With a length of zero or less, the text and marker children are left as they are.
            if (data.length > 0)
            {
                // The length is rounded to one decimal place and a double-quote character is
                // appended, so 12.34 is shown as 12.3".
                item.GetChild("text").text = Math.Round(data.length, 1).ToString() + '"';
                // The redhot child is shown only while UtilityHelper.HasKey returns false for this
                // voice id.
                item.GetChild("redhot").visible = !UtilityHelper.HasKey(data.onlyVoiceId);
            }

            GButton btn = item.GetChild("click_bg").asButton;
            btn.data = data;
            // The null-conditional call makes a click do nothing when no handler was passed in.
            btn.onClick.Set((EventContext context) =>
            {
                videoClickEvent?.Invoke(context);
            });
        }
    }
}
