/*
 * An empty class that holds no data.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class Player3DData
    {
        public Player3DData()
        {
        }
    }
}
