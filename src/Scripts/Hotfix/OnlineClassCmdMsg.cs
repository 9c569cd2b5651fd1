namespace Scripts.Hotfix
{
    /// <summary>
    /// msgType tells which command this body carries.
    /// </summary>
    public class CustomMsgBody : MsgBody
    {
        public int msgType;
    }

    public class BroadcastAudioMsg : CustomMsgBody
    {
        /// <summary>
        /// 广播url
        /// </summary>
        public string url;
    }

    public class BroadcastVideoMsg : CustomMsgBody
    {
        /// <summary>
        /// 广播url
        /// </summary>
        public string url;
    }
    
    public class PromptTipMsg : CustomMsgBody
    {
        public Prompt prompt;
    }

    /// <summary>
    /// 下课命令
    /// </summary>
    public class OfflineClassCmdMsg : CustomMsgBody
    {
        //PY_CPP_IDE = 1;// 开启编程界面
        //TEACHER_TOGGLE = 2;// 远程开启或者关闭操作
        //BLACK_OUT = 3;// 远程是否显示屏幕lock
        //ANSWER_SHOW = 4;// 是否显示答案
        //ANSWER_WRITABLE = 5; // 答案是否可编辑
        //BROADCAST_AUDIO = 6; // 广播语音
        //BROADCAST_VIDEO = 7; // 广播视频
        //FINISH_THIS_LESSON = 8; // 直接下课
        //CLOUD_PAPER_EXAM = 10; // 打开一张卷子做题目
	    //CLOUD_PAPER_SAVE = 11; // 保存当前卷子信息-后端转发到老师端
	    //CLOUD_PAPER_CLOSE = 12; // 关闭当前卷子
	
	    //REMOTE_REPLACE_SCREEN = 14; // 远程切换ide界面
	    //REMOTE_DRAG_SPLIT = 15;// 远程拖拽分割比例
        public int screenType;

        /// <summary>
        /// 0 无操作 1 学员端屏幕黑屏 2重连课程界面
        /// </summary>
        public int screenLock;
        
        /// <summary>
        /// MsgType  2 IDE类型  16：章节数据  17：教学单元数据 18：打开讲解

        /// </summary>
        public int chapterId;
        public int nodeId;
    }
}
