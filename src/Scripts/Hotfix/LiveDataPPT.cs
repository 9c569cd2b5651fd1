/*
 * Keeps the latest slide-deck state for the live room and turns changes into open or close
 * notifications. Messages carrying "status" are commands (openppt, turnpage, delppt). Messages
 * without it are full snapshots, applied only when their version differs from the stored one.
 * State lives in m_expand_data, and both _notification and IsPptNull read the current page through
 * _getPPTCurPage, where -2 means no usable page.
 */
namespace Scripts.Hotfix  {
    using VeryFS.Utilities;

    public class LiveDataPPT : LiveDataBase {
		public LiveDataPPT() {}
		public LiveDataPPT(string _version) : base(_version) {}
        public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
            if (_expand == null) return;

            if (_expand.ContainsKey("status")) {
                string _status = (string)_expand["status"];

                switch (_status) {
                    case "openppt" :
                        // openppt only stores the deck; nothing is shown until a later turnpage or
                        // snapshot triggers _notification.
                        m_expand_data = _expand;
                        break;
                    case "turnpage" :
                        // A turnpage with no stored deck is ignored, because only pptState and
                        // status are copied into the stored data.
                        if (m_expand_data != null) {
                            m_expand_data["pptState"] = _expand["pptState"];
                            m_expand_data["status"] = _status;
                            _notification();
                        }
                        break;
                    case "delppt" :
                        m_expand_data = _expand;
                        Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_ClOSE_PPT);
                        break;
                    default:
                        break;
                }
                
            } else {            
                if (m_expand_data == null || (int)m_expand_data["version"] != (int)_expand["version"]) {
                    m_expand_data = _expand;
                    _notification();
                }
            }

            base.UpdateLiveData(_msg, _expand);
        }

        private void _notification() {
            if (m_expand_data == null) {
                Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_ClOSE_PPT);
                return;
            }

            // Without a "ppt" key no notification is sent at all, so the current view is left as
            // it is.
            if (m_expand_data.ContainsKey("ppt")) {
                if (m_expand_data["ppt"] == null || !m_expand_data["ppt"].ContainsKey("pptType")) {
                    Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_ClOSE_PPT);
                    return;
                }
            
                int _type = (int)m_expand_data["ppt"]["pptType"];

                int _page = _getPPTCurPage();
                
                // pptType 0 opens with no arguments; any other type also sends the deck's dstOss
                // and the raw pptState.
                if (_type == 0) {
                    if (_page == -2) Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_ClOSE_PPT);
                    else Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_OPEN_PPT0);
                }
                else {
                    if (_page == -2) Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_ClOSE_PPT);
                    else Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_OPEN_PPT1, new object[]{(string)m_expand_data["ppt"]["dstOss"], m_expand_data["pptState"]});
                }
            }
        }

        public bool IsPptNull() {
            if (m_expand_data == null) return true;
            else if (m_expand_data.ContainsKey("ppt") && m_expand_data["ppt"] == null) return true;
            return _getPPTCurPage() == -2;
        }

        private int _getPPTCurPage() {
            if (m_expand_data == null) return -2;
            else if (!m_expand_data.ContainsKey("pptState")) return -2;
        
            var _pptState = m_expand_data["pptState"];

            if (_pptState == null) return -2;  //无数据

            // pptIndex is 1-based: 1 gives page 0, while -1 gives -2 and is treated like missing
            // state.
            return (int)_pptState["pptIndex"] - 1;
        }

        private string _getPPTUrl(int _page) {
            if (m_expand_data == null) return string.Empty;
            return (string)m_expand_data["ppt"]["images"][_page];
        }

        
	}
}
