using System;

using System.Collections.Generic;

using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;



namespace Scripts.Hotfix

{

    /// <summary>
    /// One clickable error region, placed in the picture's own pixel space.
    /// </summary>
    [Serializable]

    public class HotZoneData

    {

        public string id;    // 热区ID，用于后端回传

        public float x;      // 相对于图片的X坐标（图片左上角为0,0）

        public float y;      // 相对于图片的Y坐标

        public float width;  // 热区宽度

        public float height; // 热区高度

        public string linkGroupId; // 联动组ID，互相关联的热区有相同的ID, 打对一个就都打对



    }



    [Serializable]

    public class PictureData

    {

        public string webPictureUrl;

        public string uuid;

    }



    [Serializable]

    public class ImageFindErrorInitConfig : QuestionFindError.InitConfig

    {

        public string displayMode;



        public List<HotZoneData> hotZones;



        public List<PictureData> pictures;

    }



    /// <summary>
    /// Places a hot area at the zone's picture coordinates and raises it above the picture.
    /// </summary>
    public class ImageFindErrorHotArea : QuestionHotArea

    {

        public ImageFindErrorHotArea(QuestionFindError findError, HotZoneData data) : base(findError, data.id, data.linkGroupId, null)

        {

            gObject.xy = new Vector2(data.x, data.y);

            gObject.size = new Vector2(data.width, data.height);



            SetIsTopShow();

        } 

    }



    public class ImageFindError : QuestionFindError

    {
        private GLoader _imageLoader;

        /// <summary>
        /// Online resource behind the picture; the loader reads its local resource path.
        /// </summary>
        public IOnlineRes image;

        public ImageFindError(GComponent parent)
             : base(parent)
        {
            // Created through the factory so any registered Loader extension is used; a plain
            // GLoader is the fallback.
            GObject loaderObj = UIObjectFactory.NewObject(ObjectType.Loader);

            _imageLoader = loaderObj.asLoader;
            if (_imageLoader == null)
            {

                Debug.LogError("[QuestionFindError] 工厂创建 Loader 失败，回退到 new GLoader()");

                _imageLoader = new GLoader();

            }

            _imageLoader.autoSize = true;

            _imageLoader.fill = FillType.ScaleFree;

            _imageLoader.align = AlignType.Center;

            _imageLoader.verticalAlign = VertAlignType.Middle;



            // Index 0 keeps the picture beneath every hot area added later.
            _root.AddChildAt(_imageLoader, 0);
        }

        public override void Init(QuestionFindError.InitConfig config)

        {

            base.Init(config);



            ImageFindErrorInitConfig imageData = config as ImageFindErrorInitConfig;

            // Without any picture, nothing is built: earlier areas stay, and no hot zones are
            // created.
            if (imageData == null || imageData.pictures == null || imageData.pictures.Count == 0)

            {

                return;

            }



            _areas.Clear();

            _imageLoader.autoSize = true;

            // With autoSize the loader's size follows the loaded picture, and the question area is
            // resized to match once loading finishes.
            _imageLoader.onSizeChanged.Add(() =>

            {

                SetSize(_imageLoader.size);

            });



            // Only the first picture is used.
            var _webPicData = imageData.pictures[0];

            string url = _webPicData.webPictureUrl;

            if (url.StartsWith("//"))
            {

                url = "https:" + url;
            }

            image = new OnlineRes(url);

            _imageLoader.url = image.GetResourcePath();



            // A picture without hot zones still shows, but no tap can ever hit an error.
            if (imageData.hotZones == null)

            {

                return;

            }



            foreach (var hotZone in imageData.hotZones)

            {

                var hotArea = new ImageFindErrorHotArea(this, hotZone);

                _root.AddChild(hotArea.gObject);

                _areas.Add(hotArea);

            }

        }

        /// <summary>
        /// Centres the scaled picture in the parent on any axis where it fits; on an overflowing
        /// axis it is pinned at 0 and the sizer takes the full scaled extent so that axis can
        /// scroll.
        /// </summary>
        protected override void UpdateLayout()

        {

            if (_parent == null) return;



            float parentWidth = _parent.width;

            float parentHeight = _parent.height;

            // 判断图片是否被压缩

            float imageRealWidth = _scaler.width * _scaler.scale.x;

            float imageRealHeight = _scaler.height * _scaler.scale.y;

            // For example, a parent 800 wide with a picture 600 wide at scale 1.0 gives x = 100
            // and a sizer width of 0.
            bool isCompressed = imageRealWidth > parentWidth;

            bool isRelayout = imageRealHeight > parentHeight;

            float pureWidth = isCompressed ? imageRealWidth : 0;

            float pureHeight = isRelayout ? imageRealHeight : 0;

            _sizer.SetSize(pureWidth, pureHeight);



            float x = 0f;

            float y = 0f;

            if (!isCompressed)

            {

                x = (parentWidth - imageRealWidth) / 2.0f;

            }

            if (!isRelayout)

            {

                y = (parentHeight - imageRealHeight) / 2.0f;

            }



            _scaler.xy = new Vector2(x, y);

        }

        public override void UnInit()

        {

            base.UnInit();

            if (_imageLoader != null)

            {

                _imageLoader.Dispose();

                _imageLoader = null;

            }

            // Disposing _parent also destroys the content container that the content class built
            // for this question.
            _parent.Dispose();

        }

        public override void ZoomIn()

        {

            base.ZoomIn();

        }



        public override void ZoomOut()

        {

            base.ZoomOut();

        }



        public override void ZoomReset()

        {

            base.ZoomReset();

        }

    }

}
