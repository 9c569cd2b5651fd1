/*
 * Wraps a LiveModel, filling it from JSON and swapping in a fresh instance on ClearData.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class HomepageLive : Model
    {
        public LiveModel model = new LiveModel();

        public void FromJson(JsonData json)
        {
            model.FromJson(json);
        }

        public void ClearData()
        {
            model = new LiveModel();
        }
    }
}
