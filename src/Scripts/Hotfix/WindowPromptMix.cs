/*
 * Shows a prompt window whose content is built from the prompt's JSON info: a set of images, text,
 * or a mix of audio, text and an image. The content becomes a list of MixElement entries that
 * ImgTxtMixViewControl lays out in the content area, and each rebuild disposes the old control
 * first. For image prompts the left and right buttons step one image at a time, and UpdatePic
 * swaps the single element shown. The zoom button enlarges the window and, for images, hands all
 * urls to an ImageViewer whose index changes feed back into UpdatePic. Leaving zoom restores the
 * saved size, position and content height.
 */
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Debug = UnityEngine.Debug;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public class WindowPromptMix : WindowPrompt
    {
        
        protected GComponent _contentCom;
        private GComponent _ideComponent;
        private GButton _btnZoom;
        private GButton _btnLeft;
        private GButton _btnRight;
        private GTextField _txtImgCount;
        private Controller _zoomController;
        private Controller _imgArrowController;
        /// <summary>
        /// These are the height limits passed to the layout control. Init sets them to 150 and 330,
        /// and an image prompt with more than one image uses 330 for both.
        /// </summary>
        private int _minHeight;
        private int _maxHeight;
        /// <summary>
        /// _curImgIndex is the zero-based image shown; _maxImgIndex is the last valid index, count
        /// - 1.
        /// </summary>
        private int _curImgIndex = 0;
        private int _maxImgIndex = 0;
        /// <summary>
        /// Window size, position and content height are saved when zooming in and restored when
        /// zooming out.
        /// </summary>
        private float _originWidth;
        private float _originHeight;
        private float _originContentHeight;
        private Vector3 _originPos;

        private Prompt _promptData;

        protected ImgTxtMixViewControl _imgTxtMixViewControl;
        protected AudioPlayer _audioPlayer;
        // 图片查看器
        protected ImageViewer _imageViewer;
        protected string[] _imageUrls; // 存储当前提示的图片URL列表


        protected override string ViewName
        {
            get { return "WindowPromptMix"; }
        } 

        protected List<MixElement> _elementsData = new List<MixElement>();                                                   
        public WindowPromptMix(Prompt prompt, GComponent ideComponent)
        {
            Debug.Log("[WindowPromptMix] show");
            _promptData = prompt;
            _ideComponent = ideComponent;
            // Init reads _promptData and _ideComponent, so both are assigned first.
            Init();
            VeryFacade.Instance.SendNotification("EVT_BRING_CLOUD_VIEW_TO_FRONT");
        }

        protected void Init()
        {
            _window                  = new Window();
            _window.contentPane = UIPackage.CreateObject("Common", "WindowPrompt").asCom;
            // The drag bounds follow _ideComponent's size rather than the whole screen.
            _window.dragBounds       = new Rect(0, 0, _ideComponent.width, _ideComponent.height);
            InitMultiWindow();
            _window.Show();
            _window.closeButton.onClick.Add(closeEventHandler);
            // Removal from the stage also calls Dispose, so the control and viewer are released
            // even when the close button is not used.
            _window.onRemovedFromStage.Add(Dispose);

            _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            _contentCom = _window.contentPane.GetChild("content").asCom;
            _btnZoom = _window.contentPane.GetChild("btnZoom").asButton;
            _btnLeft = _window.contentPane.GetChild("btnLeft").asButton;
            _btnRight = _window.contentPane.GetChild("btnRight").asButton;

            _btnZoom.onClick.Set(OnClickBtnZoom);
            _btnLeft.onClick.Set(OnClickBtnLeft);
            _btnRight.onClick.Set(OnClickBtnRight);
            
            _txtImgCount = _window.contentPane.GetChild("imgCount").asTextField;
            _zoomController = _window.contentPane.GetController("zoom");
            _imgArrowController = _window.contentPane.GetController("imgarrow");

            _minHeight = 150;
            _maxHeight = 330;
            _zoomController.SetSelectedPage("true");

            JsonData info = _promptData.info;
            if (_promptData.contentType == ContentType.IMAGES)
            {
                // With more than one image, the minimum height is raised to the maximum so the
                // area keeps full height, and the arrows are shown. For example, 3 images give
                // _maxImgIndex 2 and the counter "1/3".
                if(info.Count > 1) _minHeight = _maxHeight;
                if(info.Count > 1) _imgArrowController.SetSelectedPage("true");
                _maxImgIndex = info.Count - 1;
                // UpdatePic reads the url straight from info, so it can run before _imageUrls is
                // built below.
                UpdatePic();
                
                var urls = new List<string>();
                // 构建图片URL列表
                for (int i = 0; i < info.Count; i++)
                {
                    urls.Add((string)info[i]["url"]);
                }
                _imageUrls = urls.ToArray();
            }
            else if (_promptData.contentType == ContentType.TEXT)
            {
                if (info.ContainsKey("content"))
                {
                    var contentElement            = new MixElementTxt(EImgTxtElementType.Txt, 0, (string)info["content"], 26);
                    // The main text gets a background only for prompts flagged isCrmPrompt; the
                    // additional state text follows at font size 20.
                    contentElement.showBg = _promptData.isCrmPrompt;
                    _elementsData.Add(contentElement);
                }

                if (info.ContainsKey("additionalState"))
                {
                    var stateElement = new MixElementTxt(EImgTxtElementType.Txt, 0, (string)info["additionalState"], 26);
                    stateElement.fontSize = 20;
                    _elementsData.Add(stateElement);
                }
                    

                UpdateContent();
            }
            else if (_promptData.contentType == ContentType.IMG_TXT_MIX)
            {
                // Elements are added in display order (audio, text, image), each only when its key
                // is present.
                if (info.ContainsKey("audioUrl"))
                    _elementsData.Add(new MixElement(EImgTxtElementType.Audio, 0, (string)info["audioUrl"], false));
                if (info.ContainsKey("content"))
                    _elementsData.Add(new MixElementTxt(EImgTxtElementType.Txt, 0, (string)info["content"]));
                if (info.ContainsKey("url"))
                    _elementsData.Add(new MixElement(EImgTxtElementType.Img, 0, (string)info["url"], false));

                UpdateContent();
            }
            
            // 初始化图片查看器
            _imageViewer = new ImageViewer(_window, _window.contentPane.GetChild("imageViewer").asCom);
            // The viewer's index is copied back and the content rebuilt, so the normal view and
            // the counter follow the viewer's image.
            _imageViewer.OnIndexChanged += (idx) => 
            {
                _curImgIndex = idx;
                UpdatePic();
            };
            // Stays hidden until zoom-in on an image prompt.
            _imageViewer.SetVisible(false);
        }

        protected override void InitMultiWindow()
        {
            base.InitMultiWindow();
        }

        public override void Dispose()
        {
            Debug.Log("[WindowPromptMix] dispose");
            base.Dispose();
            // These are disposed after the base window, and both references are then nulled, so a
            // repeated call skips them.
            _imgTxtMixViewControl?.Dispose();
            _imageViewer?.Cleanup();
            _imgTxtMixViewControl = null;
            _imageViewer = null;
        }

        private void HandleAudioStopped(string audioName)
        {
        }
        
        private void UpdateContent()
        {
            //  防止dispose掉
            _imgTxtMixViewControl?.Dispose();

            // When zoomed, the content fills from its top to the window bottom and min equals max:
            // a window 600 high with the content at y 80 gives 520.
            int maxHeight = _maxHeight;
            int minHeight = _minHeight;
            if (_btnZoom.selected)
            {
                _contentCom.height = _window.height - _contentCom.y;
                maxHeight          = (int)_contentCom.height;
                minHeight          = maxHeight;
            }

            _imgTxtMixViewControl = new ImgTxtMixViewControl(_contentCom, minHeight, maxHeight, _elementsData, _audioPlayer,false);
            _imgTxtMixViewControl.Init();
        }

        private void UpdatePic()
        {
            _elementsData.Clear();
            // Only the current image is shown in the normal view; the counter is 1-based, so index
            // 0 of 3 reads "1/3".
            string url = (string)_promptData.info[_curImgIndex]["url"];
            _elementsData.Add(new MixElement(EImgTxtElementType.Img, 0, url, false));
            _txtImgCount.text = string.Format("{0}/{1}", _curImgIndex + 1, _maxImgIndex + 1);
            UpdateContent();
        }

        private void OnClickBtnLeft()
        {
            // Stepping stops at the first and the last image; there is no wrap-around.
            if (_curImgIndex > 0)
            {
                _curImgIndex--;
                UpdatePic();
            }
        }

        private void OnClickBtnRight()
        {
            if (_curImgIndex < _maxImgIndex)
            {
                _curImgIndex++;
                UpdatePic();
            }
        }
        
        
        private void UpdateContentSize()
        {
            if(_elementsData != null)
            {
                // Pairs element i with content child i, so it needs the control to have made one
                // child per element, in order; each child is set to the content width less 10.
                float maxWidth = _contentCom.width - 10;
                for (int i = 0; i < _elementsData.Count; i++)
                {
                    GObject obj = _contentCom.GetChildAt(i);
                    if (_elementsData[i].infoType == EImgTxtElementType.Img)
                    {
                        float   scale  = maxWidth / obj.width;
                    }
                    obj.width = maxWidth;
                }
            }

        }
        

        private void OnClickBtnZoom()
        {
            // The arrows show only for prompts with more than one image while the zoom button is
            // not selected.
            _imgArrowController
                .SetSelectedPage(_promptData.contentType == ContentType.IMAGES && _promptData.info.Count > 1 &&
                                 !_btnZoom.selected
                    ? "true"
                    : "false");
            if (_btnZoom.selected)
            {
                // These are saved before resizing, so the other branch can put the window back
                // exactly.
                _originWidth         = _window.width;
                _originHeight        = _window.height;
                _originPos           = _window.position;
                _originContentHeight = _contentCom.height;
                
                // 根据模式调整窗口大小
                if (UIModule.IsSubWindowMode)
                {
                    // 子窗口模式：调整子窗口大小和位置
                    _window.MakeFullScreen();
                    _window.Center();
                }
                else
                {
                    // 主窗口模式：使用原有逻辑
                    _window.position     = Vector3.zero;
                    _window.SetSize(_ideComponent.width, _ideComponent.height);
                }
                // In image mode the viewer replaces the content area; otherwise the content grows
                // to the window bottom and its children are widened.
                bool isImageMode = _promptData.contentType == ContentType.IMAGES;
                _imageViewer.SetVisible(isImageMode);
                _contentCom.visible = !isImageMode;
                _contentCom.height = _window.height - _contentCom.y;
                
                // Height updates from the control stay off while zoomed and are turned back on
                // when leaving zoom.
                _imgTxtMixViewControl.EnableUpdateHeight = false;

                if (isImageMode)
                {
                    // 获取当前显示的图片URL
                    string url = _curImgIndex >= 0 && _curImgIndex < _imageUrls.Length ? _imageUrls[_curImgIndex] : _imageUrls[0];
                    // The url falls back to the first one when the index is out of range.
                    // _imageUrls is filled in Init only for image prompts, and this branch runs
                    // only for them.
                    _imageViewer.SetImages(_imageUrls, url); // 确保索引合法
                }
                else
                {
                    UpdateContentSize();
                }
                
            }
            else
            {
                // Restores the minimum height before height updates are re-enabled, then the size,
                // content height and position saved on zoom-in.
                _imgTxtMixViewControl.View.minHeight = _minHeight;
                _imgTxtMixViewControl.EnableUpdateHeight = true;
                _window.SetSize(_originWidth, _originHeight);
                _contentCom.height = _originContentHeight;
                _window.position     = _originPos;
                _imageViewer.SetVisible(false);
                _contentCom.visible = true;
                UpdateContentSize();
            }
        }

        private void closeEventHandler(EventContext context)
        {
            Dispose();
        }
    }
}
