/*
 * Declares one try-pattern entry that handles a board command and outputs its result.
 */
namespace HardwarePlugin.Boards.BoardProtocol
{
    /// <summary>
    /// 处理板卡命令的统一入口。
    /// </summary>
    public interface IBoardCommandHandler
    {
        bool TryHandleCommand(BoardCommand command, out object result);
    }
}
