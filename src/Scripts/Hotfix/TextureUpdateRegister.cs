/*
 * Binds a FairyGUI loader to an image resource so that textures the resource publishes appear in
 * the loader. Register first unregisters any binding stored in the loader's data, clears its
 * texture, records the loader in RefObjects once, and sets the parent's loadingState controller to
 * 0 before subscribing. Each update then sets the controller to 1.
 */
using FairyGUI;
using UnityEngine;
namespace Scripts.Hotfix
{
    internal class TextureUpdateRegister
	{
		GLoader _loader;
		ImageResource _resource;
        Controller _loadingState;
		public void Register(GLoader obj, ImageResource resource)
		{
            if (obj.data != null && obj.data is TextureUpdateRegister)
            {
                ((TextureUpdateRegister)obj.data).Unregister();
            }
            obj.texture = null;
            _loader = obj;
            _loader.data = this;
            _resource = resource;
            if (!_resource.RefObjects.Contains(obj)) _resource.RefObjects.Add(obj);
            _loadingState = obj.parent.GetController("loadingState");
            if (_loadingState != null)
            {
                _loadingState.selectedIndex = 0;
            }
			resource.onUpdateTexture += HandleTextureUpdate;
		}

		public void Unregister()
		{
			_resource.onUpdateTexture -= HandleTextureUpdate;
		}

		void HandleTextureUpdate(Texture2D texture)
		{
			// The first update wraps the texture with destroyMethod None, so disposing the loader
			// texture leaves it intact; later updates reload it in place.
			if (_loader.texture == null)
			{
				_loader.texture = new NTexture(texture);
				_loader.texture.destroyMethod = DestroyMethod.None;
			}
			else
			{
				_loader.texture.Reload(texture, null);
			}
			if (_loadingState != null)
			{
				_loadingState.selectedIndex = 1;
			}
		}
	}
}
