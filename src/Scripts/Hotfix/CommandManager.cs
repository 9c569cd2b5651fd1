/*
 * Tracks undo and redo history for file system commands with two stacks. Undo and Redo each move
 * one command from one stack to the other and call its Undo or Execute. When the stack they take
 * from is empty, the call does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class CommandManager
    {
        private Stack<IFileSystemCommand> undoStack = new Stack<IFileSystemCommand>();
        private Stack<IFileSystemCommand> redoStack = new Stack<IFileSystemCommand>();

        public void ExecuteCommand(IFileSystemCommand command)
        {
            command.Execute();
            undoStack.Push(command);
            // A new action ends the undone branch, so commands that were undone before it can no
            // longer be redone.
            redoStack.Clear();
        }

        public void Undo()
        {
            if (undoStack.Any())
            {
                IFileSystemCommand command = undoStack.Pop();
                command.Undo();
                redoStack.Push(command);
            }
        }

        public void Redo()
        {
            if (redoStack.Any())
            {
                IFileSystemCommand command = redoStack.Pop();
                command.Execute();
                undoStack.Push(command);
            }
        }
    }
}
