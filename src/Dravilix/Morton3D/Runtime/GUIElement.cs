/*
 * Wraps a FairyGUI GObject as a Displayable, converting design-image coordinates into display
 * coordinates using AVGStage's design centre and design scale. The constructor centres the pivot,
 * applies the design scale and re-raises the object's click, added and removed events as
 * "onClick", "onShown" and "onHidden". SetScale and Scale work in design units and honour Flip,
 * while ScaleX, ScaleY and their setters use the raw GObject scale. Load and Unload only reach the
 * overridable LoadImpl and UnloadImpl when AVGStage enabled loading at construction time.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    ///  所有的图片，视频等等UI界面对象的基类，most functions is wrapping for FairyGUI's GObject
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class GUIElement : Displayable
    {
        /// <summary>
        /// The wrapped FairyGUI object; every property here reads or writes it directly.
        /// </summary>
        public readonly GObject go;
        /// <summary>
        /// Captured once from AVGStage.EnableDisplayableLoadUnload in the constructor; later
        /// changes to the stage setting do not affect this element.
        /// </summary>
        protected bool enableLoadUnload;
        public int layer = 0;

        public GUIElement(GObject go)
        {
            this.go = go;
            this.go.onClick.Add(OnGObjectClick);
            this.go.onAddedToStage.Add(OnGObjectAddedToStage);
            this.go.onRemovedFromStage.Add(OnGObjectRemovedFromStage);
            enableLoadUnload = AVGStage.EnableDisplayableLoadUnload;

            InitGObject(go);
        }

        /// <summary>
        /// A centred pivot used as the anchor makes xy refer to the object's centre, which is the
        /// point ToRealPosition computes. In sub-window mode, positions are relative to the
        /// sub-window root instead of GRoot.
        /// </summary>
        protected static void InitGObject(GObject obj)
        {
            obj.SetPivot(0.5f, 0.5f);
            obj.pivotAsAnchor = true;

            obj.SetScale(AVGStage.DesignScale, AVGStage.DesignScale);

            if (VeryFS.Framework.Runtime.UIModule.IsSubWindowMode)
            {
                obj.anchorParent = VeryFS.Framework.Runtime.UIModule.SubwindowRoot;
            }
        }
        public float Rotation
        {
            get => go.rotation;
            set => go.rotation = value;
        }

        /// <summary>
        /// Mirrors horizontally by negating the x scale; a change reapplies the current design-unit
        /// scale so the sign updates.
        /// </summary>
        bool _flip = false;
        public bool Flip
        {
            get => _flip;
            set
            {
                if (_flip != value)
                {
                    _flip = value;
                    SetScale(Scale);
                }
            }
        }

        /// <summary>
        /// The last position passed to SetXY, in design-image coordinates; go.xy holds the
        /// converted display position.
        /// </summary>
        protected Vector2 mDesignPosition = Vector2.zero;

        public Vector2 XY
        {
            get => mDesignPosition;
            set => SetXY(value.x, value.y);
        }

        /// <summary>
        /// 获取设计图上的X坐标
        /// </summary>
        public override float X => mDesignPosition.x;
        /// <summary>
        /// 获取设计图上的Y坐标
        /// </summary>
        public override float Y => mDesignPosition.y;
        /// <summary>
        /// 获取Z坐标
        /// </summary>
        public override float Z => 0;
        /// <summary>
        /// 设置素材在设计图中的位置（内部会进行转换计算）
        /// </summary>
        public override void SetXY(float x, float y)
        {
            mDesignPosition.x = x;
            mDesignPosition.y = y;
            //Real设计图位置转gfuiRectTransform位置需要三步
            
            go.xy = ToRealPosition(mDesignPosition);
        }

        /// <summary>
        /// 设计图位置转为显示位置
        /// </summary>
        /// <param name="designPos">设计图上的位置坐标</param>
        public Vector2 ToRealPosition(Vector2 designPos)
        {
            //1、 GUI元素坐标P1，设计图部分素材进行缩放后中心为坐标原点，需要先移动（+middle）到GRoot左下角为坐标原点
            Vector2 v = designPos - AVGStage.DesignCenter;

            //2、 GUI元素坐标P2，需要将移动后的坐标乘以缩放系数，缩放大于小于一均需缩放
            v *= AVGStage.DesignScale;

            //3、 GUI元素坐标P3，官方定义，相同的位置变换后，所显示的实际位置不一样，因此需要进行叠加移动（左下角为坐标原点时图像中心显示位置）
            GComponent parentGO = (go.anchorParent != null ? go.anchorParent : GRoot.inst);
            // Worked example with design centre (960,540), design scale 0.5 and a 1280x720 parent:
            // design point (1160,540) gives offset (200,0), then (100,0) after scaling, then
            // display position (740,360).
            Vector2 ret = v + new Vector2(parentGO.width / 2, parentGO.height / 2);
            return ret;
        }

        /// <summary>
        /// 设置素材使用设计元素中心
        /// </summary>
        public void Center()
        {
            // The design centre maps to a zero offset, so the element's centre lands on the
            // parent's centre.
            XY = AVGStage.DesignCenter;
        }

        /// <summary>
        /// 设置GUI元素缩放比后的尺寸为设计素材宽高尺寸
        /// </summary>
        public void MakeFullScreen(bool noScale = false)
        {
            // With noScale, the object is reset to scale 1 and sized by FairyGUI's own full-screen
            // call. Otherwise it is sized to the design dimensions, and the scale already on the
            // object maps that size onto the screen.
            Center();

            if (noScale)
            {
                go.SetScale(1, 1);
                go.MakeFullScreen();
            }
            else
            {
                SetSize(AVGStage.DesignWidth, AVGStage.DesignHeight);
            }
        }

        /// <summary>
        /// 返回GUI显示顺序
        /// </summary>
        public virtual int SortingOrder => go.sortingOrder;

        /// <summary>
        /// 设置GUI显示顺序
        /// </summary>
        public virtual void SetSortingOrder(int value)
        {
            go.sortingOrder = value;
        }

        /// <summary>
        /// 获取GUI映射设计图的实际宽度
        /// </summary>
        public override float Width => go.width;

        /// <summary>
        /// 获取GUI映射设计图的实际高度
        /// </summary>
        public override float Height => go.height;

        /// <summary>
        /// 设置GUI映射设计图的实际宽高
        /// </summary>
        public override void SetSize(float width, float height)
        {
            go.SetSize(width, height);
        }

        /// <summary>
        /// 获取GUI缩放倍数
        /// </summary>
        public override float Scale => Mathf.Abs(go.scaleX * AVGStage.DeisgnScaleInv);

        /// <summary>
        /// 设置GUI缩放倍数（默认设计素材无缩存，需要传入合适的缩放值）
        /// </summary>
        public override void SetScale(float scale)
        {
            // The absolute value leaves the mirroring decision to _flip alone. For example,
            // SetScale(2) with design scale 0.5 sets the object scale to (1,1), or (-1,1) when
            // flipped. Scale reads it back as the absolute value of go.scaleX times
            // AVGStage.DeisgnScaleInv.
            scale = Mathf.Abs(scale);//避免传入负数
            scale *= AVGStage.DesignScale;
            go.SetScale(_flip ? -scale : scale, scale);//GFairyGUI,RectTramsform组件缩放x轴支持反向翻转
        }

        /// <summary>
        /// 获取GUI的X缩放倍数
        /// </summary>
        public override float ScaleX => Mathf.Abs(go.scaleX);

        /// <summary>
        /// 设置GUI的X缩放倍
        /// </summary>
        public override void SetScaleX(float scaleX)
        {
            // Writes the raw GObject scale without the design scale or Flip; a negative value here
            // mirrors the object regardless of Flip.
            go.scaleX = scaleX;
        }

        /// <summary>
        /// 获取GUI的Y缩放倍数
        /// </summary>
        public override float ScaleY => go.scaleY;

        /// <summary>
        /// 设置GUI的Y缩放倍数
        /// </summary>
        public override void SetScaleY(float scaleY)
        {
            go.scaleY = scaleY;
        }

        /// <summary>
        /// 获取GUI的是否可显示
        /// </summary>
        public override bool Visible => go.visible;
        /// <summary>
        /// 设置GUI的是否可显示
        /// </summary>
        public override void SetVisible(bool visible)
        {
            go.visible = visible;
        }

        public override float Alpha => go.alpha;

        public override void SetAlpha(float value)
        {
            go.alpha = value;
        }

        /// <summary>
        /// 将元素添加到舞台
        /// </summary>
        public override void AddToStage()
        {
            // Attaching is delegated to AVGStage, which places the element in its GUI layer;
            // removal only detaches it from its parent.
            AVGStage.Instance.InternalAddToGUILayer(this);
        }

        /// <summary>
        /// 将元素移出舞台
        /// </summary>
        public override void RemoveFromStage()
        {
            go.RemoveFromParent();
        }

        public override void Dispose()
        {
            go.Dispose();
        }

        /// <summary>
        /// Sealed so subclasses customise only LoadImpl and UnloadImpl and cannot bypass the flag
        /// check.
        /// </summary>
        public sealed override void Load()
        {
            if (enableLoadUnload)
            {
                LoadImpl();
            }
        }

        public sealed override void Unload()
        {
            if (enableLoadUnload)
            {
                UnloadImpl();
            }
        }

        protected virtual void LoadImpl()
        {
        }

        protected virtual void UnloadImpl()
        {
        }

        /// <summary>
        /// Forwards FairyGUI events, with the FairyGUI context as data, to the listeners created in
        /// Displayable.
        /// </summary>
        void OnGObjectClick(FairyGUI.EventContext ctx) => DispatchEvent("onClick", this, ctx);
        void OnGObjectAddedToStage(FairyGUI.EventContext ctx) => DispatchEvent("onShown", this, ctx);
        void OnGObjectRemovedFromStage(FairyGUI.EventContext ctx) => DispatchEvent("onHidden", this, ctx);
    }
}
