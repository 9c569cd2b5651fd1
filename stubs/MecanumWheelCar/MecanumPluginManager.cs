// Stand-in for the virtual mecanum-wheel car plug-in (a simulator scene that drives a car with the
// pupil's C++ code; the simulator is not here): it becomes ready at once (a handler of
// OnPluginReady is told on the next frame) and keeps what it is told (scene, code, keys, the C++
// runtime's messages in order, errors) and the callbacks; nothing is drawn or simulated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MecanumWheelCar
{
    /// <summary>
    /// The car simulator of the virtual-car popup: it runs the pupil's code, takes the pad's keys
    /// and the C++ runtime's messages, and reports errors, leaving the boundary and messages for
    /// the IDE page through the callbacks set on it.
    /// </summary>
    public class MecanumPluginManager
    {
        private static MecanumPluginManager _instance;
        private Action<bool, string> _notification;
        private Action _leaveBoundary;
        private Action<string> _messageCallback;
        private readonly HashSet<string> _pressedKeys = new HashSet<string>();
        private readonly Dictionary<string, object> _runInfo = new Dictionary<string, object>();
        private readonly List<string> _cppMessages = new List<string>();
        private Action _ready;

        /// <summary>The simulator (made on first use).</summary>
        public static MecanumPluginManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MecanumPluginManager();
                }
                return _instance;
            }
        }

        /// <summary>The scene configuration of the question (JSON) the car is driven in.</summary>
        public static string SceneConfig { get; private set; }

        /// <summary>Raised when the simulator has loaded and can run code: a handler is told on the next frame.</summary>
        public event Action OnPluginReady
        {
            add
            {
                _ready += value;
                EngineLoop.Post(() =>
                {
                    if (_ready != null && Array.IndexOf(_ready.GetInvocationList(), value) >= 0)
                    {
                        IsReady = true;
                        value();
                    }
                });
            }
            remove
            {
                _ready -= value;
            }
        }

        /// <summary>Whether the simulator has told that it is ready.</summary>
        public bool IsReady { get; private set; }

        /// <summary>The code of the current run (null before the first).</summary>
        public string Code { get; private set; }

        /// <summary>Whether code is running.</summary>
        public bool IsRunning { get; private set; }

        /// <summary>The last message of the C++ runtime.</summary>
        public string LastCppMessage { get; private set; }

        /// <summary>Sets the scene configuration of the question (JSON).</summary>
        public static void SetSceneConfig(string config)
        {
            SceneConfig = config;
        }

        /// <summary>Sets what is called with an error (true: shown as a toast) and its text.</summary>
        public void SetNotifycation(Action<bool, string> notification)
        {
            _notification = notification;
        }

        /// <summary>Sets what is called when the car leaves the scene's boundary.</summary>
        public void SetNotifyWhenLeaveBoundary(Action leaveBoundary)
        {
            _leaveBoundary = leaveBoundary;
        }

        /// <summary>Sets what is called with a message for the IDE page (a script to run there).</summary>
        public void SetMsgCallbbackAction(Action<string> messageCallback)
        {
            _messageCallback = messageCallback;
        }

        /// <summary>A key of the pad pressed (<paramref name="down"/>) or let go.</summary>
        public void ClickKeyCode(string keyCode, bool down)
        {
            if (down)
            {
                _pressedKeys.Add(keyCode);
            }
            else
            {
                _pressedKeys.Remove(keyCode);
            }
        }

        /// <summary>Starts running <paramref name="code"/>; the last run's information is cleared.</summary>
        public void StartRun(string code)
        {
            Code = code;
            IsRunning = true;
            _runInfo.Clear();
            _cppMessages.Clear();
        }

        /// <summary>Stops the run.</summary>
        public void StopRun()
        {
            IsRunning = false;
            _pressedKeys.Clear();
        }

        /// <summary>A message of the C++ runtime for the car.</summary>
        public void ReceiveCPPMsg(string message)
        {
            LastCppMessage = message;
            _cppMessages.Add(message);
        }

        /// <summary>
        /// An error of the C++ runtime: the run stops, the error is kept in the run's information
        /// ("error_type", "error_info") and reported through the notification (not as a toast).
        /// </summary>
        public void ReceiveErrorMsg(string error)
        {
            IsRunning = false;
            _runInfo["error_type"] = "runtime";
            _runInfo["error_info"] = error;
            _notification?.Invoke(false, error);
        }

        /// <summary>The information of the current or last run ("error_type", "error_info" after an error).</summary>
        public Dictionary<string, object> GetRunInfo()
        {
            return new Dictionary<string, object>(_runInfo);
        }
    }
}
