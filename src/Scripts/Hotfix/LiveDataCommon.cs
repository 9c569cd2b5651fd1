/*
 * Watches for per-device live configuration changes and asks the user to leave and re-enter the
 * room when a teacher's edit affects this device. Only USER_CONFIG_CHANGE messages are examined;
 * every other type falls straight through to base.UpdateLiveData.
 */
using System;
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveDataCommon : LiveDataBase
    {
        public LiveDataCommon()
        {
        }

        /// <summary>
        /// Passes the version string through to LiveDataBase; the parameterless form leaves it to
        /// the base default.
        /// </summary>
        public LiveDataCommon(string _version)
            : base(_version)
        {
        }

        public override void UpdateLiveData(Msg _msg, JsonData _expand)
        {
            switch (_msg.MsgType)
            {
                case MsgType.USER_CONFIG_CHANGE:
                    Debug.LogFormat("UserConfig Change {0}", _expand?.ToJson());
                    // The early returns below leave the method before base.UpdateLiveData. A
                    // config message that is null, lacks uuid or targets another device is
                    // therefore not forwarded to the base handler.
                    if (_expand == null)
                        return;
                    if (!_expand.ContainsKey("uuid"))
                        return;
                    string uuid = _expand.ReadString("uuid");
                    // Configs are addressed by device id, so changes meant for other devices are
                    // ignored.
                    if (uuid != SystemInfo.deviceUniqueIdentifier)
                        return;
                    if (_expand.ContainsKey("status") && _expand.ReadString("status") == "update")
                    {
                        if (_expand.ContainsKey("info"))
                        {
                            JsonData _info = _expand["info"];
                            bool reconnectNeed = false;
                            // Only keys present in the update are checked. A new key or a changed
                            // value sets reconnectNeed and ends the scan, while keys dropped from
                            // the update never prompt. Example: stored {a:1} and update {a:1,b:2}
                            // gives an unknown b, so the prompt is shown.
                            foreach (string key in _info.Keys)
                            {
                                if (_appProxy.LiveUserConfig.UserConfig.ContainsKey(key))
                                {
                                    if (!_appProxy.LiveUserConfig.UserConfig[key].Equals(_info[key]))
                                    {
                                        reconnectNeed = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    reconnectNeed = true;
                                    break;
                                }
                            }

                            if (reconnectNeed)
                            {
                                // The tip carries a callback that raises EVENT_LIVE_ROOM_QUIT;
                                // leaving the room waits until the tip handler calls it.
                                Action acttion = () =>
                                {
                                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_QUIT");
                                }
                                ;
                                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately(
                                    "EVENT_LIVE_ROOM_TIPS", new object[] { "指导老师修改了你的直播参数，请退出重进", acttion });
                            }
                        }
                    }
                    else if (_expand.ContainsKey("status") && _expand.ReadString("status") == "delete")
                    {
                        // A deleted config always prompts, with no comparison against the stored
                        // values.
                        Action acttion = () =>
                        {
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_QUIT");
                        }
                        ;
                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately(
                            "EVENT_LIVE_ROOM_TIPS", new object[] { "指导老师修改了你的直播参数，请退出重进", acttion });
                    }

                    break;
                default:
                    break;
            }

            base.UpdateLiveData(_msg, _expand);
        }
    }
}
