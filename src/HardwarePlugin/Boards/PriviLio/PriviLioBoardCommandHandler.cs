/*
 * Maps board command names to screen, audio, camera, button and web actions on a
 * PriviLioBoardRuntime. The result is either an immediate value or an asynchronous task.
 * TryHandleCommand is the single entry point: each case reads its arguments from the BoardCommand,
 * hands the work to the board runtime or to a private helper, and reports whether the name was
 * recognised. The location and weather helpers fetch JSON from the web API host. They read error
 * codes leniently through the JSON accessors at the bottom and reshape replies into code/result
 * objects. The handler keeps no state beyond the board it was given.
 */
using System;
using System.Threading.Tasks;
using HardwarePlugin.Boards.BoardProtocol;
using LitJson;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using Scripts.Hotfix;

namespace HardwarePlugin.Boards.PriviLio
{
    public sealed class PriviLioBoardCommandHandler : IBoardCommandHandler
    {
        /// <summary>
        /// Both API paths are relative and are appended to WebAPI.Instance.PyApiHost; the weather
        /// path also gets a cityName query added by BuildGetWeatherUrl.
        /// </summary>
        private const string GetLocationApiPath = "/third-proxy-service/v1/gwpub/pycourse/geo";
        private const string GetWeatherForecastApiPath = "/third-proxy-service/v1/gwpub/pycourse/weather/forecast7days";
        /// <summary>
        /// Milliseconds waited after a GIF call finishes, before its task returns the board's code.
        /// </summary>
        private const int VideoCallbackDelayMs = 20;
        private const int DefaultRecordDurationSeconds = 15;

        private readonly PriviLioBoardRuntime _board;

        /// <summary>
        /// The board is read at call time by every command, so a missing Screen or Audio is checked
        /// per command rather than once here.
        /// </summary>
        public PriviLioBoardCommandHandler(PriviLioBoardRuntime board)
        {
            _board = board;
        }

        /// <summary>
        /// Returns true for every recognised command name, even when the work fails, and false only
        /// for unknown names, leaving result null. For synchronous commands result is a plain value
        /// (int, bool or JSON object); for asynchronous ones it is an unawaited task, so the caller
        /// must tell them apart. A code of -1 is the shared failure value.
        /// </summary>
        public bool TryHandleCommand(BoardCommand command, out object result)
        {
            result = null;

            switch (command.Command)
            {
                case "clear":
                    // With no screen the clear is skipped but still reports success code 0.
                    _board.Screen?.Clear();
                    result = 0;
                    return true;
                case "write":
                    string text = command.GetString("text", string.Empty);
                    _board.Screen?.ShowTextWithPosition(text, 0);
                    result = 0;
                    return true;
                case "show_color":
                    result = ShowColorAsync(command);
                    return true;
                case "pic":
                    string pictureName = command.GetString("name", string.Empty);
                    // An unknown picture name resolves to a blank path, which is reported as -1
                    // without touching the screen.
                    string picturePath = PriviLioPictureNames.GetBundlePath(pictureName);
                    if (string.IsNullOrWhiteSpace(picturePath))
                    {
                        UnityEngine.Debug.LogWarning($"[PriviLioBoardCommandHandler] pic name not found: {pictureName}");
                        result = -1;
                        return true;
                    }
                    result = _board.SetScreenBackgroundImageAsync(picturePath);
                    return true;
                case "video":
                    string videoName = command.GetString("name", string.Empty);
                    string videoPath = PriviLioVideoNames.GetBundlePath(videoName);
                    if (string.IsNullOrWhiteSpace(videoPath))
                    {
                        UnityEngine.Debug.LogWarning($"[PriviLioBoardCommandHandler] video name not found: {videoName}");
                        result = -1;
                        return true;
                    }
                    // loop is passed inverted as SetScreenGifAsync's untilDone flag, so loop=true
                    // gives untilDone=false and the default loop=false gives untilDone=true.
                    bool loop = command.GetBool("loop", false);
                    result = SetScreenGifWithCallbackDelayAsync(videoPath, !loop);
                    return true;
                case "music":
                    string name = command.GetString("name", string.Empty);
                    if (_board.Audio == null)
                    {
                        result = -1;
                        return true;
                    }

                    // Names listed as effects go to the effect player; any other name, including
                    // an empty one, goes to the music player.
                    result = PriviLioAudioEffectNames.IsEffect(name)
                        ? _board.Audio.PlayEffectUntilDoneAsync(name)
                        : _board.Audio.PlayMusicUntilDoneAsync(name);
                    return true;
                case "speak":
                    string speakText = command.GetString("text", string.Empty);
                    string voice = command.GetString("voice", "小核桃");
                    // Without an audio component the result is a completed task holding -1, so the
                    // caller still receives a task.
                    result = _board.Audio?.SpeakUntilDoneAsync(speakText, voice) ?? Task.FromResult(-1);
                    return true;
                case "mic":
                    if (_board.Audio == null)
                    {
                        // Without audio, mic returns a JSON object with code -1 and empty text
                        // directly rather than a task.
                        result = TextResult(-1, string.Empty);
                        return true;
                    }

                    result = _board.Audio.RecognizeOnceAsync();
                    return true;
                case "chat":
                    // chat always answers success with empty text; nothing reaches the board.
                    result = TextResult(0, string.Empty);
                    return true;
                case "button":
                    string key = command.GetString("key", string.Empty);
                    // Only a button state of exactly 1 counts as pressed; the key is passed to the
                    // board as given, empty when absent.
                    result = _board.GetButtonState(key) == 1;
                    return true;
                case "shake":
                    result = _board.IsShaking;
                    return true;
                case "cameraInit":
                    result = _board.InitCameraAsync();
                    return true;
                case "recognize":
                    result = TextResult(0, string.Empty);
                    return true;
                case "record":
                    string recordFilename = command.GetString("filename", string.Empty);
                    // Duration is read in seconds as a float and rounded to whole seconds, e.g.
                    // 14.6 becomes 15; when absent it defaults to 15.
                    int recordDurationSeconds = Mathf.RoundToInt(command.GetFloat("duration", DefaultRecordDurationSeconds));
                    result = _board.Audio?.RecordUntilDoneAsync(recordFilename, recordDurationSeconds) ?? Task.FromResult(-1);
                    return true;
                case "playRecord":
                    string playRecordFilename = command.GetString("filename", string.Empty);
                    result = _board.Audio?.PlayRecordUntilDoneAsync(playRecordFilename) ?? Task.FromResult(-1);
                    return true;
                case "getTime":
                    result = GetTimeResult();
                    return true;
                case "getLoc":
                    result = GetLocationAsync();
                    return true;
                case "getWeather":
                    // cityName takes priority and city is used only when cityName is blank; if
                    // both are blank, GetWeatherAsync returns error 1001.
                    result = GetWeatherAsync(FirstNonEmpty(
                        command.GetString("cityName", string.Empty),
                        command.GetString("city", string.Empty)));
                    return true;
                case "startLook":
                    result = _board.StartLookAsync();
                    return true;
                case "endLook":
                    result = _board.EndLookAsync();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the code/result pair as a Newtonsoft JObject, unlike the other result builders,
        /// which use LitJson JsonData; a null text becomes an empty string.
        /// </summary>
        private static JObject TextResult(int code, string text)
        {
            return new JObject
            {
                ["code"] = code,
                ["result"] = text ?? string.Empty
            };
        }

        /// <summary>
        /// Sends a GET to the location endpoint and reduces the reply to one place name. An empty
        /// body or any exception gives code -1. A non-zero error code in the reply is passed
        /// through with its message, or with a fallback message when the message is blank.
        /// </summary>
        private async FSTask<JsonData> GetLocationAsync()
        {
            try
            {
                string responseText = await HttpRequest.Instance.SendRequest(
                    WebAPI.Instance.PyApiHost + GetLocationApiPath,
                    string.Empty,
                    "GET",
                    true,
                    "application/json",
                    false,
                    10,
                    MsgBoxType.Always,
                    true);

                if (string.IsNullOrWhiteSpace(responseText))
                {
                    return LocationResult(-1, "定位请求失败");
                }

                JsonData rootJson = JsonMapper.ToObject(responseText);
                // errcode is checked first, then errCode; a reply with neither counts as success
                // (0).
                int errCode = ReadInt(rootJson, "errcode", ReadInt(rootJson, "errCode", 0));
                string errMsg = FirstNonEmpty(
                    ReadString(rootJson, "errmsg"),
                    ReadString(rootJson, "errMsg"));

                // data is read before the error check but used only on success; a missing data
                // field still yields code 0 with an empty place name.
                JsonData data = TryGetJsonValue(rootJson, "data", out JsonData dataJson) ? dataJson : null;
                if (errCode != 0)
                {
                    return LocationResult(errCode, string.IsNullOrWhiteSpace(errMsg) ? "定位失败" : errMsg);
                }

                JsonData dataResult = BuildLocationData(data);
                // The most specific non-blank field wins: City, then Region, then Prov. For
                // example, a blank City and a Region of "X" returns "X".
                string result = FirstNonEmpty(
                    ReadString(dataResult, "City"),
                    ReadString(dataResult, "Region"),
                    ReadString(dataResult, "Prov"));
                return LocationResult(0, result);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardCommandHandler] getLoc failed: {e.Message}");
                return LocationResult(-1, "定位请求失败");
            }
        }

        /// <summary>
        /// Converts the current timestamp in whole seconds into date parts, so sub-second precision
        /// is dropped; weekday is reported as 1 (Monday) to 7 (Sunday).
        /// </summary>
        private static JsonData GetTimeResult()
        {
            long timestampSeconds = TimeUtil.GetTimestampSecond();
            DateTime now = TimeUtil.TimeStampSecondsToDateTime(timestampSeconds);
            JsonData resultData = new JsonData();
            resultData["year"] = now.Year;
            resultData["month"] = now.Month;
            resultData["day"] = now.Day;
            resultData["hour"] = now.Hour;
            resultData["minute"] = now.Minute;
            resultData["second"] = now.Second;
            resultData["weekday"] = ToMondayBasedWeekday(now.DayOfWeek);

            JsonData result = new JsonData();
            result["code"] = 0;
            result["result"] = resultData;
            return result;
        }

        /// <summary>
        /// Awaits the board's GIF call, then waits VideoCallbackDelayMs more before handing back
        /// the board's code unchanged.
        /// </summary>
        private async FSTask<int> SetScreenGifWithCallbackDelayAsync(string gifKey, bool untilDone)
        {
            int code = await _board.SetScreenGifAsync(gifKey, untilDone);
            await FSTask.Delay(VideoCallbackDelayMs);
            return code;
        }

        /// <summary>
        /// Parses rgb_str, clears the screen and fills it with the packed colour, then optionally
        /// waits before reporting 0. An unparsable string returns -1 without touching the screen.
        /// </summary>
        private async FSTask<int> ShowColorAsync(BoardCommand command)
        {
            string rgbString = command.GetString("rgb_str", string.Empty);
            if (!TryParsePythonRgbString(rgbString, out int color))
            {
                return -1;
            }

            _board.Screen?.Clear();
            _board.Screen?.SetColor(color);

            // duration_s wins over time, and both absent gives 0, which skips the wait. Seconds
            // are truncated to whole milliseconds, e.g. 1.5 waits 1500 ms.
            float durationSeconds = command.GetFloat("duration_s", command.GetFloat("time", 0f));
            if (durationSeconds > 0f)
            {
                await FSTask.Delay((int)(durationSeconds * 1000f));
            }

            return 0;
        }

        /// <summary>
        /// A blank city name is rejected locally with code 1001 before any request. Otherwise the
        /// flow mirrors GetLocationAsync: an empty body or exception gives -1, a non-zero
        /// errcode/errCode is passed through, and success returns the list of daily conditions.
        /// </summary>
        private async FSTask<JsonData> GetWeatherAsync(string cityName)
        {
            if (string.IsNullOrWhiteSpace(cityName))
            {
                return StructuredErrorResult(1001, "城市名称不能为空");
            }

            try
            {
                string responseText = await HttpRequest.Instance.SendRequest(
                    WebAPI.Instance.PyApiHost + BuildGetWeatherUrl(cityName),
                    string.Empty,
                    "GET",
                    true,
                    "application/json",
                    false,
                    10,
                    MsgBoxType.Always,
                    true);

                if (string.IsNullOrWhiteSpace(responseText))
                {
                    return StructuredErrorResult(-1, "天气请求失败");
                }

                JsonData rootJson = JsonMapper.ToObject(responseText);
                int errCode = ReadInt(rootJson, "errcode", ReadInt(rootJson, "errCode", 0));
                string errMsg = FirstNonEmpty(
                    ReadString(rootJson, "errmsg"),
                    ReadString(rootJson, "errMsg"));

                JsonData data = TryGetJsonValue(rootJson, "data", out JsonData dataJson) ? dataJson : null;
                if (errCode != 0)
                {
                    return StructuredErrorResult(errCode, string.IsNullOrWhiteSpace(errMsg) ? "天气请求失败" : errMsg);
                }

                return WeatherSuccessResult(data);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardCommandHandler] getWeather failed: {e.Message}");
                return StructuredErrorResult(-1, "天气请求失败");
            }
        }

        private static string BuildGetWeatherUrl(string cityName)
        {
            // The city name is trimmed and percent-encoded, e.g. " New York " becomes
            // cityName=New%20York.
            return $"{GetWeatherForecastApiPath}?cityName={Uri.EscapeDataString(cityName.Trim())}";
        }

        private static JsonData LocationResult(int code, string result)
        {
            JsonData resultJson = new JsonData();
            resultJson["code"] = code;
            resultJson["result"] = result ?? string.Empty;
            return resultJson;
        }

        /// <summary>
        /// Copies only the four location fields, each defaulting to an empty string, so a null or
        /// incomplete data object still yields a complete object.
        /// </summary>
        private static JsonData BuildLocationData(JsonData data)
        {
            JsonData result = new JsonData();
            result["IsoCode"] = ReadString(data, "IsoCode", "");
            result["Region"] = ReadString(data, "Region", "");
            result["Prov"] = ReadString(data, "Prov", "");
            result["City"] = ReadString(data, "City", "");
            return result;
        }

        /// <summary>
        /// The result is forced to a JSON array before filling, so a missing or non-array forecast
        /// still returns code 0 with an empty array. Each forecast entry contributes its
        /// conditionDay string in order, blank when absent.
        /// </summary>
        private static JsonData WeatherSuccessResult(JsonData weatherData)
        {
            JsonData result = new JsonData();
            result.SetJsonType(JsonType.Array);

            if (TryGetJsonValue(weatherData, "forecast", out JsonData forecastData) && forecastData != null && forecastData.IsArray)
            {
                for (int i = 0; i < forecastData.Count; i++)
                {
                    result.Add(ReadString(forecastData[i], "conditionDay"));
                }
            }

            JsonData container = new JsonData();
            container["code"] = 0;
            container["result"] = result;
            return container;
        }

        private static JsonData StructuredErrorResult(int code, string message)
        {
            JsonData result = new JsonData();
            result["code"] = code;
            result["result"] = message ?? string.Empty;
            return result;
        }

        /// <summary>
        /// Accepts strings like "(255, 128, 0)": it requires exactly three comma-separated
        /// integers, each in 0..255, and any failure leaves color at -1.
        /// </summary>
        private static bool TryParsePythonRgbString(string rgbString, out int color)
        {
            color = -1;
            if (string.IsNullOrWhiteSpace(rgbString))
            {
                return false;
            }

            // Trim removes every leading and trailing parenthesis, so "255,128,0" without
            // parentheses is accepted too.
            string normalized = rgbString.Trim().Trim('(', ')');
            string[] parts = normalized.Split(',');
            if (parts.Length != 3)
            {
                return false;
            }

            if (!int.TryParse(parts[0].Trim(), out int red)
                || !int.TryParse(parts[1].Trim(), out int green)
                || !int.TryParse(parts[2].Trim(), out int blue))
            {
                return false;
            }

            if (!IsByteRgbValue(red) || !IsByteRgbValue(green) || !IsByteRgbValue(blue))
            {
                return false;
            }

            // Packs red into the low byte and blue into the third byte: (255, 128, 0) gives 0 <<
            // 16 | 128 << 8 | 255 = 33023.
            color = (blue << 16) | (green << 8) | red;
            return true;
        }

        private static bool IsByteRgbValue(int value)
        {
            return value >= 0 && value <= 255;
        }

        /// <summary>
        /// Returns string values as they are and any other JSON value through ToString, e.g. the
        /// number 5 as "5". A missing key, null value or conversion error gives defaultValue.
        /// </summary>
        private static string ReadString(JsonData json, string key, string defaultValue = "")
        {
            if (!TryGetJsonValue(json, key, out JsonData value) || value == null)
            {
                return defaultValue;
            }

            try
            {
                return value.IsString ? (string)value : value.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Accepts int, long or numeric-string values. A long outside the int range makes
        /// Convert.ToInt32 throw, which is caught and turned into defaultValue.
        /// </summary>
        private static int ReadInt(JsonData json, string key, int defaultValue)
        {
            if (!TryGetJsonValue(json, key, out JsonData value) || value == null)
            {
                return defaultValue;
            }

            try
            {
                if (value.IsInt)
                {
                    return (int)value;
                }

                if (value.IsLong)
                {
                    return Convert.ToInt32((long)value);
                }

                return int.TryParse(value.ToString(), out int parsed) ? parsed : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        private static int ToMondayBasedWeekday(DayOfWeek dayOfWeek)
        {
            // DayOfWeek counts Sunday as 0, so only Sunday is remapped to 7; Monday through
            // Saturday keep 1 to 6.
            return dayOfWeek == DayOfWeek.Sunday ? 7 : (int)dayOfWeek;
        }

        /// <summary>
        /// Succeeds only when json is an object that contains key. A null json, an empty key, a
        /// non-object value or any exception from the JSON library gives false with value null.
        /// </summary>
        private static bool TryGetJsonValue(JsonData json, string key, out JsonData value)
        {
            value = null;
            if (json == null || string.IsNullOrEmpty(key))
            {
                return false;
            }

            try
            {
                if (json.IsObject && json.ContainsKey(key))
                {
                    value = json[key];
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Whitespace-only strings count as empty, and the first usable value is returned
        /// untrimmed. An all-blank or null list gives an empty string.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i]))
                {
                    return values[i];
                }
            }

            return string.Empty;
        }
    }
}
