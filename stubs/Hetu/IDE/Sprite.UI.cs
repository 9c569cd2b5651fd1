// Stand-in for the block IDE's Hetu.IDE.Sprite (the block IDE is not here): the members of a
// sprite that answer its right-click menu.
using FairyGUI;
using Hetu.Block.UI;
using LitJson;

namespace Hetu.IDE
{
    public partial class Sprite
    {

        protected virtual void CopyCoordinateToPasteBoard(EventContext context)
        {
            var p = Position;
            var arr = new JsonData();
            arr.SetJsonType(JsonType.Array);
            arr.Add((double)p.x);
            arr.Add((double)p.y);
            arr.Add((double)p.z);
            ContextMenu.inst.CopyData = new ContextMenu.CopyPasteData
            {
                type = "coordinate3d",
                value = new JsonData { ["position"] = arr },
            };
        }

        protected virtual void PasteCoordinate(EventContext context)
        {
            var data = ContextMenu.inst.CopyData;
            if (data?.value == null || !data.value.ContainsKey("position"))
            {
                return;
            }
            var arr = data.value["position"];
            if (arr != null && arr.IsArray && arr.Count >= 3)
            {
                Position = new UnityEngine.Vector3(ToFloat(arr[0]), ToFloat(arr[1]), ToFloat(arr[2]));
                ContextMenu.inst.CopyData = null;
            }
        }

        private static float ToFloat(JsonData d)
        {
            float.TryParse(d.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f);
            return f;
        }
    }
}
