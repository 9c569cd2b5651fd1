/*
 * Holds a drag region's type and rectangle and writes them out as a JSON object; SetData returns
 * the same instance, so it can be chained straight into SetJsonString.
 */
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class DragData
    {
        public const float LINE_WIDTH = 20;

        public string dragType = "";

        public float x;
        public float y;
        public float width;
        public float height;

        public DragData SetData(DragType dragType, Rect rect)
        {
            // The enum's name, not its number, is stored, so the JSON type field carries the name.
            this.dragType = dragType.ToString();

            this.x = rect.x;
            this.y = rect.y;
            this.width = rect.width;
            this.height = rect.height;
            
            return this;
        }

        public string SetJsonString()
        {
            JsonData jdata = new JsonData();
            jdata["type"] = dragType;
            jdata["x"] = x;
            jdata["y"] = y;
            jdata["width"] = width;
            jdata["height"] = height;

            string outString = jdata.ToJson();
            return outString;
        }
    }
}
