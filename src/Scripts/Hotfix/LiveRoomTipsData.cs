/*
 * Holds a tip's text, two button labels, an icon and two callbacks.
 */
using System;

namespace Scripts.Hotfix
{
    public class LiveRoomTipsData
    {
        public string tips;
        public string btn1;
        public string btn2;
        public Action action;
        public Action action1;
        public string icon;
    }
}
