/*
 * Declares a command type with no members of its own, so it has only the behaviour it inherits
 * from VeryCommand.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class NextChapterCommand : VeryCommand
    {
    }
}
