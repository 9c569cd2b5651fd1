using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Opens the popups that are kept in <see cref="UIEntity"/>.
    /// </summary>
    public static class UI
    {
        /// <summary>Opens a new <typeparamref name="T"/> on <paramref name="layer"/>.</summary>
        public static FSTask<T> OpenAsync<T>(UILayer layer) where T : UIEntityPopup, new()
        {
            var popup = new T { Layer = layer };
            UIEntity.Add(popup);
            return FSTask.FromResult(popup);
        }
    }
}
