/*
 * Links a live-room FairyGUI view to the shared brush DrawBoard and DrawCanvas so the
 * teacher-authorized student can draw and everyone sees the strokes. OnCreate injects the UI
 * fields and builds the operate panels, so it must run before OnRegister. OnRegister subscribes to
 * canvas stroke callbacks, stage touch events and popup events, and OnRemove unsubscribes from
 * them. While the room config marks this user as the drawer, local strokes are converted from
 * screen space into a canvas sized to the fitted background picture and sent through AppProxy.
 * Incoming remote operations are scaled from the sender's canvas size back to screen space and
 * replayed on DrawCanvas. Both directions share the m_TmpTracks buffer.
 */
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Brush;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    public abstract class LiveRoomDrawBoardMediator : VeryMediator
    {
        /// <summary>
        /// HandleNotification passes every one of these names to HandleRemoteOperateNotification
        /// first, then handles the operate-switch and exclude-area names itself.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]{
            "EVT_BRUSH_UPDATE_OPERATE",
            "EVT_BRUSH_UPDATE_EXCLUDE_AREA",
            "EVT_BRUSH_RAMOTE_OPERATE",
            "EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_START",
            "EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_STOP",
            "EVENT_LIVE_ROOM_TEACHER_STATE",
            "EVENT_LIVE_ROOM_RECONNECT_SUCCESS",
        };

        /// <summary>
        /// Holds the background picture; its texture size decides the fitted area that both sides
        /// treat as the drawing canvas.
        /// </summary>
        [UIName("screen1")]
        protected GLoader mortonLoader;     //莫兰迪图
        [UIName]
        protected GLoader drawArea;         //绘制区域

        [UIName]
        protected GLoader brushLoader;      //画笔代码绘制流

        [UIName]
        protected GComponent brushInfo;
        [UIName("brushInfo.operateType")]
        protected Controller operateType;
        [UIName("brushInfo.operateItem")]
        protected GComponent operateItem;
        [UIName("brushInfo.shapeOperateItem")]
        protected GComponent shapeOperateItem;

        /// <summary>
        /// Wrappers around operateItem and shapeOperateItem, built in OnCreate, entered on register
        /// and exited on remove.
        /// </summary>
        protected LiveRoomOperateItem m_OperateItem;
        protected LiveRoomShapeOperateItem m_ShapeOperateItem;
        protected AppProxy m_AppProxy;

        [UIName("brushInfo.isSelf")]
        protected Controller isSelfCtrl;
        [UIName("brushInfo.studentLabel")]
        protected GLabel studentLabel;

        public override string MediatorName => "LiveRoomBrushMediator";
        /// <summary>
        /// Static, so the mode set by the most recent SwitchOperate on any of these mediators is
        /// what every reader sees.
        /// </summary>
        public static LiveRoomOperateId LiveRoomOperateId { get; private set; }

        public override void OnCreate()
        {
            // Injection must come first, because the operate items and InitDrawBoard read the
            // injected fields.
            UIBase.Inject(this);

            m_OperateItem = new LiveRoomOperateItem();
            m_OperateItem.OnCreate(operateItem);
            m_ShapeOperateItem = new LiveRoomShapeOperateItem();
            m_ShapeOperateItem.OnCreate(shapeOperateItem);

            InitDrawBoard();

            OnCreate_Remote();
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            m_OperateItem.OnEnter();
            m_ShapeOperateItem.OnEnter();

            // Registering lifts any cursor lock left over from an earlier OnRemove. Later popups
            // pass their own ban flag through the same handler.
            ChangeCursor(null, false);
            UIPopup.OnPopupShow += ChangeCursor;

            // The start, draw and stop callbacks send mouse states 0, 1 and 2 through
            // SyncOperateData.
            DrawCanvas.Instance.MouseDownAction += MouseDown;
            DrawCanvas.Instance.StartOperateAction += MouseDownDraw;
            DrawCanvas.Instance.DrawOperateAction += MouseMoveDraw;
            DrawCanvas.Instance.StopOperateAction += MouseUpDraw;

            OnRegister_Remote();

            // m_AppProxy is only set here, so the remote-notification and sync code that uses it
            // depends on the mediator being registered.
            m_AppProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            OperateManager.Instance.SelfUserId = m_AppProxy.UserId.ToString();

            RefreshOperateArea();
            // Starts in Point mode, which leaves drawing state, and then applies the current
            // authorization from the room config.
            SwitchOperate(LiveRoomOperateId.Point, true);
            RefreshAuthorizeStatus();
        }

        public override void OnRemove()
        {
            base.OnRemove();

            m_OperateItem.OnExit();
            m_ShapeOperateItem.OnExit();

            OnRemove_Remote();

            UIPopup.OnPopupShow -= ChangeCursor;

            DrawCanvas.Instance.MouseDownAction -= MouseDown;
            DrawCanvas.Instance.StartOperateAction -= MouseDownDraw;
            DrawCanvas.Instance.DrawOperateAction -= MouseMoveDraw;
            DrawCanvas.Instance.StopOperateAction -= MouseUpDraw;

            // Locks the cursor at -2 after the canvas callbacks are detached.
            ChangeCursor(null, true);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            // Runs for every notification; its own switch ignores names it does not handle.
            HandleRemoteOperateNotification(notification);

            switch (notification.Name)
            {
                case "EVT_BRUSH_UPDATE_OPERATE":
                    // The body must be an object array holding a LiveRoomOperateId and a bool that
                    // says whether to update the panels.
                    object[] values = notification.Body as object[];
                    SwitchOperate((LiveRoomOperateId)values[0], (bool)values[1]);
                    break;
                case "EVT_BRUSH_UPDATE_EXCLUDE_AREA":
                    RefreshExcludeArea();
                    break;
            }
        }

        /// <summary>
        /// Only the shape panel is affected; the main operate panel keeps its visibility.
        /// </summary>
        private void SetOperateItemsVisible(bool visible)
        {
            m_ShapeOperateItem.SetVisible(visible, false);
        }

        /// <summary>
        /// Reuses a scene object named DrawBoard or instantiates the prefab from Resources. The
        /// brush loader stays hidden and untouchable, and drawing is exited, until authorization
        /// turns them on.
        /// </summary>
        private void InitDrawBoard()
        {
            brushInfo.visible = false;
            brushLoader.touchable = false;
            brushLoader.visible = false;
            var go = GameObject.Find("DrawBoard");
            if (go == null)
            {
                go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Brush/Prefab/DrawBoard"));
                go.name = "DrawBoard";
                go.transform.localPosition = Vector3.zero;
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.one;
            }

            var drawBoard = DrawBoard.Instance;
            drawBoard.SetRenderTarget(brushLoader);
            drawBoard.ExitDraw();
            drawBoard.FguiCanvasIsShow = false;
        }

        private void RefreshOperateArea()
        {
            UpdateDrawArea();
            m_OperateItem.UpdateOperateArea();
            m_ShapeOperateItem.UpdateOperateArea();
        }

        /// <summary>
        /// Rebuilds the list from scratch so that hidden panels stop excluding their screen area
        /// from drawing.
        /// </summary>
        private void RefreshExcludeArea()
        {
            GeometryUtil.ExcludeAreas.Clear();
            if (m_OperateItem.Visible)
                GeometryUtil.ExcludeAreas.Add(m_OperateItem.ScreenArea);
            if (m_ShapeOperateItem.Visible)
                GeometryUtil.ExcludeAreas.Add(m_ShapeOperateItem.ScreenArea);
        }

        /// <summary>
        /// Point mode exits drawing and every other mode enters it. Example: when Shape is chosen
        /// while the shape panel is hidden, visible becomes true and the panel is shown and
        /// refreshed; choosing Shape again reads visible as false, so the panel stays hidden. With
        /// updateUI false, the shape panel always ends up hidden.
        /// </summary>
        private void SwitchOperate(LiveRoomOperateId liveRoomOperateId, bool updateUI)
        {
            LiveRoomOperateId = liveRoomOperateId;
            if (liveRoomOperateId == LiveRoomOperateId.Point)
                ExitDraw();
            else
                EnterDraw();

            // The controller page index equals the enum's numeric value.
            operateType.selectedIndex = (int)liveRoomOperateId;
            // Choosing Shape again toggles the shape panel, so its visibility is read before the
            // panels are hidden.
            bool visible = !m_ShapeOperateItem.Visible;
            SetOperateItemsVisible(false);

            if (updateUI)
            {
                if (liveRoomOperateId == LiveRoomOperateId.Shape)
                {
                    m_ShapeOperateItem.SetVisible(visible, false);
                    if (visible)
                        m_ShapeOperateItem.Refresh();
                }
            }

            RefreshExcludeArea();
        }

        private void EnterDraw()
        {
            // The guard keeps EnterDraw from being called again while drawing is already active.
            if (DrawBoard.Instance.IsInDrawingState())
                return;

            DrawBoard.Instance.EnterDraw();
        }

        private void ExitDraw()
        {
            // The guard skips ExitDraw when not drawing.
            if (!DrawBoard.Instance.IsInDrawingState())
                return;

            DrawBoard.Instance.ExitDraw();
        }

        /// <summary>
        /// ban true forces cursor -2 and locks further cursor changes. ban false only unlocks and
        /// leaves the current cursor as it is.
        /// </summary>
        private void ChangeCursor(UIPopup popup, bool ban)
        {
            if (DrawCanvas.Instance == null) return;
            if (ban)
            {
                DrawCanvas.Instance.SetCursor(-2);
                DrawCanvas.Instance.BanChangeCursor = true;
            }
            else
            {
                DrawCanvas.Instance.BanChangeCursor = false;
            }
        }

        #region remote

        /// <summary>
        /// Starts as the loader's own size and is replaced by the aspect-fitted texture size
        /// whenever a texture is present.
        /// </summary>
        private Vector2 m_MortonSize;
        /// <summary>
        /// The panel's original position; its y is kept when RefreshAuthorizeStatus re-centres the
        /// panel horizontally.
        /// </summary>
        private Vector2 m_OperateItemPos;
        private bool m_InTouch;
        private Vector2 m_Offset;
        /// <summary>
        /// Corners of drawArea converted into brushInfo-local coordinates, captured once at
        /// register, that bound where the panel can be dragged.
        /// </summary>
        private Vector2 m_MovePosMin;
        private Vector2 m_MovePosMax;
        /// <summary>
        /// Shared scratch buffer: filled from outgoing strokes before serialization and from
        /// incoming track strings before replay. DrawCanvas receives this same list instance.
        /// </summary>
        private List<Vector2> m_TmpTracks = new List<Vector2>();

        private void OnCreate_Remote()
        {

        }

        private void OnRegister_Remote()
        {
            // Stage-wide touch handlers let the operate panel be dragged around.
            Stage.inst.onTouchBegin.Add(TouchBegin);
            Stage.inst.onTouchMove.Add(TouchMove);
            Stage.inst.onTouchEnd.Add(TouchEnd);
            m_MortonSize = new Vector2(mortonLoader.width, mortonLoader.height);
            m_OperateItemPos = operateItem.position;
            m_MovePosMin = drawArea.LocalToGlobal(Vector2.zero);
            m_MovePosMin = brushInfo.GlobalToLocal(m_MovePosMin);
            m_MovePosMax = drawArea.LocalToGlobal(new Vector2(drawArea.width, drawArea.height));
            m_MovePosMax = brushInfo.GlobalToLocal(m_MovePosMax);
        }

        private void OnRemove_Remote()
        {
            Stage.inst.onTouchBegin.Remove(TouchBegin);
            Stage.inst.onTouchMove.Remove(TouchMove);
            Stage.inst.onTouchEnd.Remove(TouchEnd);
        }

        private void HandleRemoteOperateNotification(INotification notification)
        {
            // The config is fetched once per notification, before it is known whether the name is
            // relevant.
            LiveDataRoomConfig liveDataRoomConfigTemp = LivePlayerManager.Instance.GetLiveData<LiveDataRoomConfig>(Common.MsgType.ConfigSyncData);

            switch (notification.Name)
            {
                case "EVT_BRUSH_RAMOTE_OPERATE":
                    ParseRemoteOperateData(notification.Body as JsonData);
                    break;
                case "EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_START":
                    // Clears the canvas first. If this user now draws, the draw area is recomputed
                    // and a grant hint is shown. Otherwise, if isSelfCtrl still shows the previous
                    // self-drawing state, a stop hint is shown. This check must come before
                    // RefreshAuthorizeStatus overwrites isSelfCtrl.
                    DrawCanvas.Instance.ClearAll();
                    if (liveDataRoomConfigTemp.IsSelfDraw)
                    {
                        UpdateDrawArea();
                        VeryFacade.Instance.ShowHint("老师已授权你使用画笔");
                    }
                    else if (isSelfCtrl.selectedIndex == 1)
                    {
                        VeryFacade.Instance.ShowHint("老师已停止你使用画笔");
                    }
                    RefreshAuthorizeStatus();
                    break;
                case "EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_STOP":
                    DrawCanvas.Instance.ClearAll();
                    // User ids are compared as strings, so the hint names either this user or the
                    // drawer's nickname.
                    if (liveDataRoomConfigTemp.IsDrawUserId == m_AppProxy.UserId.ToString())
                    {
                        VeryFacade.Instance.ShowHint("老师已停止你使用画笔");
                    }
                    else
                    {
                        VeryFacade.Instance.ShowHint($"老师已停止{liveDataRoomConfigTemp.IsDrawUserNickname}使用画笔");
                    }
                    RefreshAuthorizeStatus();
                    break;
                case "EVENT_LIVE_ROOM_TEACHER_STATE":
                    // The body is unboxed as an int. When the state is 1 and this user is drawing,
                    // an authorize-draw message is sent with false and empty strings.
                    int state = (int)notification.Body;
                    if (state == 1)
                    {
                        if (liveDataRoomConfigTemp.IsSelfDraw)
                        {
                            m_AppProxy.SendAuthorizeDrawMsg(false, "", "");
                        }
                    }
                    break;
                case "EVENT_LIVE_ROOM_RECONNECT_SUCCESS":
                    RefreshAuthorizeStatus();
                    break;
            }
        }

        /// <summary>
        /// brushInfo shows whenever anyone is authorized. The brush loader, the self controller and
        /// FguiCanvasIsShow follow only whether this user is the drawer.
        /// </summary>
        private void RefreshAuthorizeStatus()
        {
            LiveDataRoomConfig liveDataRoomConfigTemp = LivePlayerManager.Instance.GetLiveData<LiveDataRoomConfig>(Common.MsgType.ConfigSyncData, true);

            brushInfo.visible = liveDataRoomConfigTemp.IsAuthorizeInDraw;
            brushLoader.visible = liveDataRoomConfigTemp.IsSelfDraw;
            isSelfCtrl.selectedIndex = liveDataRoomConfigTemp.IsSelfDraw ? 1 : 0;

            if (liveDataRoomConfigTemp.IsAuthorizeInDraw)
            {
                // x is the horizontal centre of drawArea. The panel is centred on it at its
                // original y, and the label's x is moved to it.
                float x = drawArea.position.x + drawArea.width * 0.5f;
                operateItem.position = new Vector3(x - operateItem.width * 0.5f, m_OperateItemPos.y, 0f);
                studentLabel.position = new Vector3(x, studentLabel.position.y, 0f);

                if (!string.IsNullOrEmpty(liveDataRoomConfigTemp.IsDrawUserNickname))
                {
                    // Names longer than 5 characters are cut to 4 plus "..."; for example, a
                    // 7-character name shows its first 4 characters. Names of 5 or fewer are shown
                    // whole.
                    if (liveDataRoomConfigTemp.IsDrawUserNickname.Length > 5)
                        studentLabel.text = liveDataRoomConfigTemp.IsDrawUserNickname.Substring(0, 4) + "...正在使用画笔";
                    else
                        studentLabel.text = liveDataRoomConfigTemp.IsDrawUserNickname + "正在使用画笔";
                }
            }

            if (liveDataRoomConfigTemp.IsSelfDraw)
            {
                // The drawer starts in Line mode and everyone else in Point mode, without updating
                // the panels.
                m_OperateItem.Refresh();
                m_OperateItem.SwitchOperate(LiveRoomOperateId.Line, true, false);
            }
            else
            {
                m_OperateItem.SwitchOperate(LiveRoomOperateId.Point, true, false);
            }

            DrawBoard.Instance.FguiCanvasIsShow = liveDataRoomConfigTemp.IsSelfDraw;
            RefreshExcludeArea();
        }

        /// <summary>
        /// Starts a drag only when the touch lands on operateItem or one of its descendants. It
        /// then stores the offset between the pointer and the panel's position, so the grab point
        /// stays under the pointer.
        /// </summary>
        private void TouchBegin(EventContext cxt)
        {
            DisplayObject touchTarget = Stage.inst.touchTarget;

            // A touch with no target gives a null owner, which matches neither check, so no drag
            // starts.
            bool vaild = operateItem.IsAncestorOf((touchTarget != null ? touchTarget.gOwner : null)) ||
                (touchTarget != null ? touchTarget.gOwner : null) == operateItem;
            if (!vaild)
                return;

            m_InTouch = true;
            DrawCanvas.Instance.BanChangeCursor = true;

            Vector2 mousePos = brushInfo.GlobalToLocal(cxt.inputEvent.position);
            m_Offset = mousePos - new Vector2(operateItem.position.x, operateItem.position.y);
        }

        /// <summary>
        /// Moves the panel while a drag is active and both containers are visible, keeping the
        /// panel inside the captured bounds. Example: with min x 100, max x 900 and a panel 200
        /// wide, x is held within 100 to 700.
        /// </summary>
        private void TouchMove(EventContext cxt)
        {
            if (!brushInfo.visible || !operateItem.visible)
                return;

            if (!m_InTouch)
                return;

            Vector2 mousePos = cxt.inputEvent.position;
            Vector2 tmpPos = brushInfo.GlobalToLocal(mousePos);
            tmpPos -= m_Offset;
            float posX = System.Math.Clamp(tmpPos.x, m_MovePosMin.x, m_MovePosMax.x - operateItem.width);
            float posY = System.Math.Clamp(tmpPos.y, m_MovePosMin.y, m_MovePosMax.y - operateItem.height);
            operateItem.SetPosition(posX, posY, 0f);
        }

        private void TouchEnd(EventContext cxt)
        {
            // Runs on every touch end, drag or not, and recomputes the draw and exclude areas from
            // the panel's current position.
            m_InTouch = false;
            DrawCanvas.Instance.BanChangeCursor = false;

            RefreshOperateArea();
            RefreshExcludeArea();
        }

        /// <summary>
        /// Keys missing from the JSON keep their defaults. A missing MS leaves mouseState at -1, so
        /// nothing is replayed. The drawing user is taken from the room config, not from the
        /// message.
        /// </summary>
        private void ParseRemoteOperateData(JsonData data)
        {
            int mouseState = -1;
            float x = 0;
            float y = 0;
            OperateType operateType = 0;
            Scripts.Brush.BrushType brushType = 0;
            ShapeType shapeType = 0;
            Color brushColor = Color.clear;
            int brushSize = 0;
            long createTime = 0;
            string track = string.Empty;
            int canvasW = 0;
            int canvasH = 0;
            LiveDataRoomConfig liveDataRoomConfig = LivePlayerManager.Instance.GetLiveData<LiveDataRoomConfig>(Common.MsgType.ConfigSyncData);
            string drawUserId = liveDataRoomConfig.IsDrawUserId;

            if (data.ContainsKey("MS"))
                mouseState = data.ReadInt("MS");
            if (data.ContainsKey("X"))
                x = data.ReadFloat("X");
            if (data.ContainsKey("Y"))
                y = data.ReadFloat("Y");
            if (data.ContainsKey("OT"))
                operateType = (OperateType)data.ReadInt("OT");
            if (data.ContainsKey("BT"))
                brushType = (Scripts.Brush.BrushType)data.ReadInt("BT");
            if (data.ContainsKey("ST"))
                shapeType = (ShapeType)data.ReadInt("ST");
            if (data.ContainsKey("BC"))
                brushColor = StringUtil.HtmlStrToColor(data.ReadString("BC"));
            if (data.ContainsKey("BS"))
                brushSize = data.ReadInt("BS");
            if (data.ContainsKey("CT"))
                createTime = data.ReadLong("CT");
            if (data.ContainsKey("FD"))
                track = data.ReadString("FD");
            if (data.ContainsKey("CW"))
                canvasW = data.ReadInt("CW");
            if (data.ContainsKey("CW"))
                canvasH = data.ReadInt("CH");

            // The point and the track are both rescaled from the sender's canvas size to the local
            // fitted size. The track fills m_TmpTracks before DrawCanvas is called.
            Vector2 localPos = TranslateLocalToScreen(canvasW, canvasH, new Vector2(x, y));

            ParseTrackData(canvasW, canvasH, track);

            // Logs the decoded message only when running in the Unity editor.
            if (UnityEngine.Application.isEditor)
                Debug.Log($"ReceiveBrushMsg {mouseState} {x} {y} {(int)operateType} {(int)brushType} " +
                    $"{(int)shapeType} {StringUtil.Color2Str(brushColor)} {brushSize} {createTime} {track} {canvasW}*{canvasH}");

            // Mouse states 0, 1 and 2 replay down, move and up; only the down message carries
            // style fields.
            if (mouseState == 0)
                DrawCanvas.Instance.UpdateMouseDown(localPos, operateType, brushType, shapeType,
                    brushColor, brushSize, createTime, drawUserId, m_TmpTracks);
            else if (mouseState == 1)
                DrawCanvas.Instance.UpdateMouseMove(localPos, operateType, createTime, drawUserId, m_TmpTracks);
            else if (mouseState == 2)
                DrawCanvas.Instance.UpdateMouseUp(localPos, operateType, createTime, drawUserId, m_TmpTracks);
        }

        private void MouseDown()
        {

        }

        private void MouseDownDraw()
        {
            SyncOperateData(0);
        }

        private void MouseMoveDraw()
        {
            SyncOperateData(1);
        }

        private void MouseUpDraw()
        {
            // After the up message is sent, a finished Brush-type stroke is removed from the local
            // canvas 3 seconds later by a one-shot timer owned by this mediator.
            SyncOperateData(2);

            OperateBase operateData = DrawCanvas.Instance.CurOperate;
            if (operateData != null && operateData.OperateType == OperateType.Brush)
            {
                BrushData brushData = operateData as BrushData;
                TimerSystem.Instance.TimeOnce(this, 3f, () =>
                {
                    DrawCanvas.Instance.Clear(brushData);
                });
            }
        }

        private void SyncOperateData(int mouseStatus)
        {
            LiveDataRoomConfig liveDataRoomConfigTemp = LivePlayerManager.Instance.GetLiveData<LiveDataRoomConfig>(Common.MsgType.ConfigSyncData);

            // Only the currently authorized drawer sends anything.
            if (!liveDataRoomConfigTemp.IsSelfDraw)
                return;

            // The sender id comes from CurLiveClassInfo.userId, not from AppProxy.UserId.
            string userId = m_AppProxy.CurLiveClassInfo.userId.ToString();

            var op = OperateManager.Instance;
            OperateType operateType = op.OperateType;
            OperateBase operateData = DrawCanvas.Instance.CurOperate;
            // On mouse down, operation types that create a new operation get a fresh millisecond
            // timestamp. That value is then sent with every later message of the stroke.
            if (mouseStatus == 0 && OperateBase.NeedCreateOperate(operateType))
            {
                if (operateData != null)
                    operateData.CreateTime = TimeUtil.GetTimestampMillisecond();
            }

            switch (operateType)
            {
                case OperateType.Brush:
                    if (operateData == null) return;
                    BrushData brushData = operateData as BrushData;
                    if (brushData == null) return;
                    List<Vector2> operateDataTracks = brushData.TmpTrackData;

                    // The newest track point is converted and sent as the message position,
                    // together with the fitted canvas size.
                    int tmpIndex = operateDataTracks.Count - 1;
                    (Vector2 canvasSize, Vector2 localP) = TranslateScreenToLocal(operateDataTracks[tmpIndex]);
                    int canvasWidth = (int)canvasSize.x;
                    int canvasHeight = (int)canvasSize.y;

                    // Down sends the full style with an empty track. Move sends the whole
                    // converted track for Line brushes only. Up sends the brush type and the whole
                    // converted track.
                    if (mouseStatus == 0)
                        m_AppProxy.SendBrushMsg(userId, mouseStatus, localP, (int)operateType,
                            (int)brushData.BrushType, (int)brushData.ShapeType, StringUtil.Color2Str(brushData.BrushColor),
                            brushData.BrushSize, brushData.CreateTime, string.Empty, canvasWidth, canvasHeight);
                    else if (mouseStatus == 1)
                    {
                        if (brushData.BrushType == Scripts.Brush.BrushType.Line)
                        {
                            TranslateBrushDataScreenToLocal(brushData.TmpTrackData);
                            m_AppProxy.SendBrushMsg(userId, mouseStatus, localP, (int)operateType, 0, 0, "", 0, operateData.CreateTime,
                                BrushData.SerializeTrackData(m_TmpTracks), canvasWidth, canvasHeight);
                        }
                    }
                    else if (mouseStatus == 2)
                    {
                        TranslateBrushDataScreenToLocal(brushData.TmpTrackData);
                        m_AppProxy.SendBrushMsg(userId, mouseStatus, localP, (int)operateType, (int)brushData.BrushType, 0, "", 0, operateData.CreateTime,
                            BrushData.SerializeTrackData(m_TmpTracks), canvasWidth, canvasHeight);
                    }
                    break;
                case OperateType.Eraser:
                case OperateType.Clear:
                    // Eraser and clear messages carry only the operation type; every other field
                    // is zero or empty.
                    m_AppProxy.SendBrushMsg(userId, mouseStatus, Vector2.zero, (int)operateType, 0, 0, "", 0, 0, "", 0, 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 计算莫兰迪图最大显示区域
        /// </summary>
        private Vector2 GetMortonAreaSize()
        {
            // Without a texture, the last computed size is returned, which starts out as the
            // loader size captured at register.
            if (mortonLoader.texture != null)
            {
                float fguiImageWidth = mortonLoader.width;
                float fguiImageHeight = mortonLoader.height;
                float textureImageWidth = mortonLoader.texture.width;
                float textureImageHeight = mortonLoader.texture.height;
                // Aspect fit: a 1000x600 loader with a 1920x1080 texture gives scales 0.5208 and
                // 0.5556. The smaller one wins, so the fitted size is 1000x562.5.
                float minScale = System.Math.Min((fguiImageWidth / textureImageWidth), (fguiImageHeight / textureImageHeight));
                m_MortonSize = new Vector2(textureImageWidth * minScale, textureImageHeight * minScale);
            }
            return m_MortonSize;
        }

        /// <summary>
        /// 屏幕顶部的坐标转换成绘制区域的坐标
        /// </summary>
        private (Vector2 canvasSize, Vector2 localP) TranslateScreenToLocal(Vector2 screenPos)
        {
            // Flips y from Unity's bottom-left screen origin to FairyGUI's top-left global origin.
            screenPos.y = Screen.height - screenPos.y;

            Vector2 mortonSize = GetMortonAreaSize();

            Vector2 localP = drawArea.GlobalToLocal(screenPos);
            // Shifts by half the gap between the fitted picture and drawArea. Example: a 1000x600
            // area with a 1000x562.5 picture gives ySub -37.5, so local y 18.75 becomes 0, the
            // picture's top edge.
            float xSub = mortonSize.x - drawArea.width;
            float ySub = mortonSize.y - drawArea.height;
            return (mortonSize, localP + new Vector2(xSub * 0.5f, ySub * 0.5f));
        }

        /// <summary>
        /// 绘制区域局部坐标转换成屏幕顶部的坐标（考虑到不同分辨率，需要计算偏移值）
        /// </summary>
        private Vector2 TranslateLocalToScreen(int canvasWidth, int canvasHeight, Vector2 localPos)
        {
            Vector2 mortonSize = GetMortonAreaSize();

            // Scales from the sender's canvas to the local fitted size. Example: sender 800x450
            // and local 1000x562.5 give 1.25 on both axes, so (400,225) becomes (500,281.25).
            float xScale = mortonSize.x / canvasWidth;
            float yScale = mortonSize.y / canvasHeight;
            localPos = new Vector2(localPos.x * xScale, localPos.y * yScale);

            Vector2 screenPos = drawArea.LocalToGlobal(localPos);
            // Converts back to Unity's bottom-origin screen y, which the canvas and the incoming
            // path expect.
            screenPos.y = Screen.height - screenPos.y;
            return screenPos;
        }

        /// <summary>
        /// 轨迹坐标 屏幕->本地
        /// </summary>
        private void TranslateBrushDataScreenToLocal(List<Vector2> tracks)
        {
            // Clears the shared buffer first, so it holds only this stroke's points converted to
            // canvas coordinates.
            m_TmpTracks.Clear();
            for (int i = 0; i < tracks.Count; i++)
            {
                var localP = TranslateScreenToLocal(tracks[i]).localP;
                m_TmpTracks.Add(localP);
            }
        }

        /// <summary>
        /// 轨迹坐标 本地->屏幕
        /// </summary>
        private void ParseTrackData(int canvasWidth, int canvasHeight, string trackStr)
        {
            // Deserializes into the shared buffer and then converts each point in place to screen
            // coordinates.
            BrushData.DeserializeTrackData(trackStr, m_TmpTracks);
            for (int i = 0; i < m_TmpTracks.Count; i++)
            {
                m_TmpTracks[i] = TranslateLocalToScreen(canvasWidth, canvasHeight, m_TmpTracks[i]);
            }
        }

        private void UpdateDrawArea()
        {
            Vector2 mortonSize = GetMortonAreaSize();

            // Insets drawArea by half the size difference on each axis. Example: a 1000x600 area
            // with a 1000x562.5 picture gives subW 0 and subH 18.75.
            float subW = Mathf.Abs(drawArea.width - mortonSize.x) * 0.5f;
            float subH = Mathf.Abs(drawArea.height - mortonSize.y) * 0.5f;
            // The start corner is taken at the bottom of the inset area, so after the y flip it
            // has the lower screen y. The resulting Rect therefore has a positive height.
            Vector2 screenStartPos = drawArea.LocalToGlobal(new Vector2(subW, drawArea.height - subH));
            Vector2 screenEndPos = drawArea.LocalToGlobal(new Vector2(drawArea.width - subW, subH));
            screenStartPos.y = Screen.height - screenStartPos.y;
            screenEndPos.y = Screen.height - screenEndPos.y;
            GeometryUtil.DrawArea = new Rect(screenStartPos.x, screenStartPos.y, screenEndPos.x - screenStartPos.x, screenEndPos.y - screenStartPos.y);
        }

        #endregion
    }

    /// <summary>
    /// Each subclass binds the same behaviour to one view and only changes its registration name.
    /// </summary>
    [View("LiveRoomSmallClass.Main")]
    public class LiveRoomDrawBoardPCMediator : LiveRoomDrawBoardMediator
    {
        public override string MediatorName => "LiveRoomBrushPCMediator";
    }

    [View("LiveRoomSmallClassPad.Main")]
    public class LiveRoomDrawBoardPadMediator : LiveRoomDrawBoardMediator
    {
        public override string MediatorName => "LiveRoomBrushPadMediator";
    }

    [View("LiveRoomAdaptSmallClass.Main")]
    public class LiveRoomDrawBoardAdaptMediator : LiveRoomDrawBoardMediator
    {
        public override string MediatorName => "LiveRoomBrushAdaptMediator";
    }
}
