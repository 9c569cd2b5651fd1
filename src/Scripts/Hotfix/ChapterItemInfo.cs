/*
 * Declares an item that fills itself from LitJson data through TryParse.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public interface ChapterItemInfo
    {
        void TryParse(JsonData jsonData);
    }
}
