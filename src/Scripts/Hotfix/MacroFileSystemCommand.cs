/*
 * Groups several file system commands into one undo step. Execute runs them in list order, and
 * Undo reverses them from last to first, so later commands are undone before the earlier ones they
 * may rely on. A null or empty list makes both methods do nothing.
 */
using System.Collections.Generic;
namespace Scripts.Hotfix
{
    // 宏命令，可以组合多个文件系统命令
    public class MacroFileSystemCommand<T> : IFileSystemCommand where T : IFileSystemCommand
    {
        private List<T> commands;

        public MacroFileSystemCommand(List<T> commands)
        {
            this.commands = commands;
        }

        public void Execute()
        {
            if (commands != null && commands.Count > 0)
            {
                foreach (var command in commands)
                    command.Execute();
            }
        }

        public void Undo()
        {
            if (commands != null && commands.Count > 0)
            {
                for (int i = commands.Count - 1; i >= 0; i--)
                {
                    commands[i].Undo();
                }
            }
        }
    }
}
