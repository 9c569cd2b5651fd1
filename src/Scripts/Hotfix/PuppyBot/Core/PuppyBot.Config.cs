/*
 * Shared static settings for the bot's audio and voice output, plus two lookup tables that turn
 * label strings into GestureType and FaceActionType values. Only the save path is computed, and it
 * is built once from the application's persistent data folder when the class is first used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix.PuppyBot.Core
{
public class PuppyBotConfig
{
    /// <summary>
    /// Ends with a slash, so a file name can be appended directly to form a full path.
    /// </summary>
    public static readonly string AUDIO_SAVE_PATH = $"{UnityEngine.Application.persistentDataPath}/puppyBot/audio/";
    public static readonly string VOICE_NAME = "longxiaochun_v2";
    public static readonly string VOICE_FORM = "PCM";
    /// <summary>
    /// Sample rates are in hertz; SAMPLE_RATE_8K offers a lower 8000 Hz option next to the 16000 Hz
    /// default.
    /// </summary>
    public static readonly int SAMPLE_RATE = 16000;
    public static readonly int SAMPLE_RATE_8K = 8000;
    public static readonly int VOLUME = 100;
    public static readonly int RATE = 1;
    public static readonly int PITCH = 1;
    /// <summary>
    /// Keys use the default string comparer, so lookups are case-sensitive: "thumb_up" finds
    /// nothing, while "Thumb_up" maps to GestureType.Thumb_up.
    /// </summary>
    public static readonly Dictionary<string, GestureType> GestureMap = new Dictionary<string, GestureType>()
        {
            {   "One", GestureType.One },
            {   "Five", GestureType.Five },
            {   "Fist", GestureType.Fist },
            {   "OK", GestureType.OK },
            {   "Prayer", GestureType.Prayer },
            {   "Congratulation", GestureType.Congratulation },
            {   "Honour", GestureType.Honour },
            {   "Heart_single", GestureType.Heart_single },
            {   "Thumb_up", GestureType.Thumb_up },
            {   "Thumb_down", GestureType.Thumb_down },
            {   "ILY", GestureType.ILY },
            {   "Palm_up", GestureType.Palm_up },
            {   "Heart_1", GestureType.Heart_1 },
            {   "Heart_2", GestureType.Heart_2 },
            {   "Heart_3", GestureType.Heart_3 },
            {   "Two", GestureType.Two },
            {   "Three", GestureType.Three },
            {   "Four", GestureType.Four },
            {   "Six", GestureType.Six },
            {   "Seven", GestureType.Seven },
            {   "Eight", GestureType.Eight },
            {   "Nine", GestureType.Nine },
            {   "Rock", GestureType.Rock },
            {   "Insult", GestureType.Insult }
        };
    /// <summary>
    /// An unlisted label does not fall back to Other: indexing with it throws KeyNotFoundException,
    /// and TryGetValue returns false.
    /// </summary>
    public static readonly Dictionary<string, FaceActionType> FaceActionMap = new Dictionary<string, FaceActionType>
    {
        { "OpenMouth", FaceActionType.OpenMouth },
        { "LeftBlink", FaceActionType.LeftBlink },
        { "RightBlink", FaceActionType.RightBlink },
        { "LiftHead", FaceActionType.LiftHead },
        { "DownHead", FaceActionType.DownHead },
        { "RightHead", FaceActionType.RightHead },
        { "LeftHead", FaceActionType.LeftHead},
        { "Other", FaceActionType.Other }
    };
}
}
