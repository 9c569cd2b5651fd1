/*
 * Declares an asynchronous face-look detector that works on a Unity Texture, plus the string names
 * of the board commands.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace HardwarePlugin.Boards.PriviLio
{
    public interface IPriviLioFaceLookProvider
    {
        /// <summary>
        /// Returns a standard Task, so callers can await it directly; the texture is the only
        /// input.
        /// </summary>
        Task<PriviLioFaceLookResult> DetectAsync(Texture tex);
    }

    public static class PriviLioCommandNames
    {
        /// <summary>
        /// These are const strings, so their values are compiled into every place that uses them,
        /// and changing one means rebuilding those places. Spellings mix snake_case, as in
        /// "show_color", with camelCase, as in "cameraInit".
        /// </summary>
        public const string Clear = "clear";
        public const string Write = "write";
        public const string ShowColor = "show_color";
        public const string Pic = "pic";
        public const string Video = "video";
        public const string Music = "music";
        public const string Speak = "speak";
        public const string Mic = "mic";
        public const string Chat = "chat";
        public const string Button = "button";
        public const string Shake = "shake";
        public const string CameraInit = "cameraInit";
        public const string Color = "color";
        public const string Recognize = "recognize";
        public const string Record = "record";
        public const string PlayRecord = "playRecord";
        public const string GetTime = "getTime";
        public const string GetLoc = "getLoc";
        public const string GetWeather = "getWeather";
        public const string ServoInit = "servoInit";
        public const string Servo = "servo";
        public const string StartLook = "startLook";
        public const string EndLook = "endLook";
    }
}
