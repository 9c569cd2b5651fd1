/*
 * Static helpers for a mistake-review mode, shared by every caller. Two string lists record loaded
 * sound URLs and local audio paths, and switching isMistake off unloads every recorded sound and
 * empties both lists. ConvertJsonData reshapes question JSON. For CHOICE questions it flattens
 * fields from the top level, questionDetail and questionDetail.questionData into one object.
 * Picture and option URLs are rewritten into httpPre/relativePath/suffix objects built by
 * GetUrlSeperate.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Utilities;


public class MortonMistakeUtil
{
    // 标记
    public static bool _isMistake = false;

    // 加载过的sound及其当前状态
    public static List<string> loadedSounds = new List<string>();

    // 本地音频路径
    public static List<string> localSounds = new List<string>();

    public static bool isMistake
    {
        get => _isMistake;
        // Setting false unloads each recorded sound through AudioModule and clears both lists.
        // Setting true only sets the flag.
        set
        {
            if (value == false)
            {
                for (int i = 0; i < loadedSounds.Count; i++)
                {
                    AudioModule.UnloadSound(loadedSounds[i]);
                }

                loadedSounds.Clear();
                localSounds.Clear();
            }

            _isMistake = value;
        }
    }

    /// <summary>
    /// Duplicate paths are ignored; lookup is a linear scan of the list.
    /// </summary>
    public static void AddLocalSound(string path)
    {
        if (!localSounds.Contains(path))
        {
            localSounds.Add(path);
        }
    }

    public static bool isExist(string path)
    {
        return localSounds.Contains(path);
    }

    /// <summary>
    /// Duplicate URLs are ignored, so each sound is unloaded only once when the mode is switched
    /// off.
    /// </summary>
    public static void AddSounds(string url)
    {
        if (!loadedSounds.Contains(url))
        {
            loadedSounds.Add(url);
        }
    }

    public static JsonData ConvertJsonData(JsonData data)
    {
        // A CHOICE question is reshaped, an empty type yields an empty JsonData, and any other
        // type returns null.
        string type = data["questionType"].ToString();
        switch (type)
        {
            case "CHOICE":
                return ParseChoiceData(data);
            case "":
                return new JsonData();
        }

        return null;
    }


    public static JsonData ParseChoiceData(JsonData data)
    {
        // The three field groups come from three levels: the top level, questionDetail and
        // questionDetail.questionData.
        List<string> baseField = new List<string>() {"questionId", "questionType"};
        List<string> baseField1 = new List<string>() {"knowledge", "name"};
        List<string> baseField2 = new List<string>()
        {
            "analyze", "contexts", "stem", "answerFeedbackType", "questionFeedbacks", "objectUrls", "toolConfigList",
            "skinVersion", "questionItem"
        };

        JsonData data1 = new JsonData();
        for (int i = 0; i < baseField.Count; i++)
        {
            data1[baseField[i]] = data[baseField[i]];
        }

        for (int i = 0; i < baseField1.Count; i++)
        {
            data1[baseField1[i]] = data["questionDetail"][baseField1[i]];
        }

        for (int i = 0; i < baseField2.Count; i++)
        {
            data1[baseField2[i]] = data["questionDetail"]["questionData"][baseField2[i]];
        }

        data1["pictures"] = TryToParsePicture(data["questionDetail"]["questionData"]["pictures"]);
        JsonData bUrl = new JsonData();
        // audioUrl is always set to an object whose relativePath and suffix are null.
        bUrl["relativePath"] = null;
        bUrl["suffix"] = null;
        data1["audioUrl"] = bUrl;
        // 处理WebUrl
        var images = data1["analyze"]["images"];
        for (int i = 0; i < images.Count; i++)
        {
            images[i]["imageUrl"]["httpPre"] = "https:" + (images[i]["imageUrl"]["httpPre"])?.ToString();
        }

        //处理选项
        for (int i = 0; i < data1["questionItem"]["options"].Count; i++)
        {
            JsonData selectOption = data1["questionItem"]["options"][i];
            // Only options with a non-empty webOptionUrl get an optionUrl object.
            string webOptionUrl = selectOption.ReadString("webOptionUrl", "");
            if (!string.IsNullOrEmpty(webOptionUrl))
            {
                data1["questionItem"]["options"][i]["optionUrl"] =
                    GetUrlSeperateJson((data1["questionItem"]["options"][i]["webOptionUrl"]).ToString());
            }
        }

        return data1;
    }


    private static string[] GetUrlSeperate(string url)
    {
        List<string> list = new List<string>();
        string[] strs = url.Split(@"/");
        string url1 = "https:";
        string suffix = "";
        string relativePath = "";
        for (int i = 0; i < strs.Length; i++)
        {
            if (i < strs.Length - 1)
            {
                url1 += "/" + strs[i];
            }
            else
            {
                string[] strs1 = strs[i].Split(@".");
                suffix = strs1[0];
                relativePath = "." + strs1[1];
            }
        }

        url1 = url1.Replace("///", "//");
        url1 += "/";
        // Returned order is prefix, base name, then dot-extension. Callers store index 1 as
        // relativePath and index 2 as suffix, so the JSON gets relativePath "pic" and suffix
        // ".png".
        list.Add(url1);
        list.Add(suffix);
        list.Add(relativePath);
        return list.ToArray();
    }

    private static JsonData TryToParsePicture(JsonData data)
    {
        JsonData imagesData = new JsonData();
        for (int i = 0; i < data.Count; i++)
        {
            JsonData json1 = new JsonData();
            JsonData json2 = new JsonData();
            // Copies coordinate and scaleValue unchanged; only webPictureUrl is split.
            json1["coordinate"] = data[i]["coordinate"];
            json1["scaleValue"] = data[i]["scaleValue"];

            string url = data[i]["webPictureUrl"].ToString();
            string[] strs = GetUrlSeperate(url);
            json2["httpPre"] = strs[0];
            json2["relativePath"] = strs[1];
            json2["suffix"] = strs[2];
            json1["pictureUrl"] = json2;
            imagesData.Add(json1);
        }

        return imagesData;
    }

    //处理选项url
    private static JsonData GetUrlSeperateJson(string url)
    {
        JsonData json = new JsonData();
        string[] strs = GetUrlSeperate(url);
        json["httpPre"] = strs[0];
        json["relativePath"] = strs[1];
        json["suffix"] = strs[2];
        return json;
    }
}
