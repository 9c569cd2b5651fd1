namespace Scripts.Hotfix.Hardware
{
    /// <summary>
    /// 以二进制模式工作的控制板基类，力控指示灯板， 力控智能车控制板，核桃V5，核桃V6，iot星航S20的基类
    /// </summary>
    public class ControlBoardBin : ControlBoardBase
    {
    }
}
