// Stand-in for the link to a control board (a serial port, Bluetooth or the desktop helper, with
// the board at its far end; neither the links nor a board are here). The board that is plugged in
// is the one the setting HOTFIX_BOARD names (one of the app's registered board names); its battery
// level is HOTFIX_BOARD_BATTERY (1 good, 2 middle, 3 low; 1 by default) and its firmware version
// HOTFIX_BOARD_VERSION (1 by default). Without HOTFIX_BOARD no board is plugged in and a search
// finds nothing. HOTFIX_BOARD_HUB names a plugged-in hub (a registered hub name: the wireless
// adapter that hub-only boards, such as the AI dog, link through); without it no hub is there. An open port takes every command, register write and download and writes it to
// the console; it answers each read with the board's idle state: no input changed, no output, and
// the run mode the board was last reset into (0 after power-on, running nothing).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BoardLink
{
    /// <summary>An open link to the board that is plugged in.</summary>
    public sealed class BoardPort
    {
        private BoardPort(string name, int battery, int version)
        {
            Name = name;
            Battery = battery;
            Version = version;
        }

        /// <summary>The board's registered name.</summary>
        public string Name { get; }

        /// <summary>Battery level: 1 good, 2 middle, 3 low.</summary>
        public int Battery { get; }

        /// <summary>Firmware version.</summary>
        public int Version { get; }

        public bool IsOpen { get; private set; }

        /// <summary>The run mode the board was last reset into (0 after power-on: running nothing).</summary>
        public int RunMode { get; private set; }

        /// <summary>
        /// Looks for a plugged-in board among the given names; opens and gives its port, or null
        /// when none of them is plugged in.
        /// </summary>
        public static BoardPort Search(IEnumerable<string> names)
        {
            string plugged = Environment.GetEnvironmentVariable("HOTFIX_BOARD");
            if (string.IsNullOrEmpty(plugged) || names == null)
            {
                return null;
            }
            foreach (string name in names)
            {
                if (name == plugged)
                {
                    var port = new BoardPort(plugged, Setting("HOTFIX_BOARD_BATTERY", 1), Setting("HOTFIX_BOARD_VERSION", 1));
                    port.IsOpen = true;
                    Debug.Log("[Board " + plugged + "] connected, battery " + port.Battery + ", version " + port.Version);
                    return port;
                }
            }
            return null;
        }

        /// <summary>The plugged-in hub among the given names, or null when none of them is plugged in.</summary>
        public static string FindHub(IEnumerable<string> names)
        {
            string plugged = Environment.GetEnvironmentVariable("HOTFIX_BOARD_HUB");
            if (string.IsNullOrEmpty(plugged) || names == null)
            {
                return null;
            }
            foreach (string name in names)
            {
                if (name == plugged)
                {
                    return plugged;
                }
            }
            return null;
        }

        /// <summary>Sends a command or register write (what it is, and its text).</summary>
        public void Send(string what, string text)
        {
            Debug.Log("[Board " + Name + "] " + what + ": " + text);
        }

        /// <summary>Sends one file of a download.</summary>
        public void Download(string fileName, byte[] data)
        {
            Debug.Log("[Board " + Name + "] download " + fileName + " (" + data.Length + " bytes): " + Preview(data));
        }

        /// <summary>Restarts the board's controller into the given run mode.</summary>
        public void Reset(int runMode)
        {
            RunMode = runMode;
            Debug.Log("[Board " + Name + "] reset into run mode " + runMode);
        }

        public void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
                Debug.Log("[Board " + Name + "] closed");
            }
        }

        private static int Setting(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }

        private static string Preview(byte[] data)
        {
            string text = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 200));
            return text.Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
