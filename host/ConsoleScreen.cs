using System;
using System.Text;
using FairyGUI;

namespace Host
{
    /// <summary>
    /// The console as screen and touch: prints the display tree under <c>GRoot.inst</c> and turns
    /// typed commands into clicks and typing. A path is the children's names from the root,
    /// joined by '/'.
    /// </summary>
    public sealed class ConsoleScreen
    {
        /// <summary>Whether any screen stands on the root.</summary>
        public bool HasScreen
        {
            get { return GRoot.inst.numChildren > 0; }
        }

        /// <summary>Carries out one command line; false for <c>quit</c>.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            switch (words[0])
            {
                case "quit":
                    return false;
                case "tree":
                    PrintTree();
                    break;
                case "click":
                    if (words.Length > 1)
                    {
                        Act(words[1], Click);
                    }
                    break;
                case "type":
                    if (words.Length > 1)
                    {
                        string text = words.Length > 2 ? words[2] : string.Empty;
                        Act(words[1], target => TypeInto(target, text));
                    }
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        /// <summary>Prints every object under the root, one a line, indented by depth.</summary>
        public void PrintTree()
        {
            var text = new StringBuilder();
            Append(text, GRoot.inst, 0);
            Console.Write(text.ToString());
        }

        private static void Append(StringBuilder text, GObject obj, int depth)
        {
            text.Append(' ', depth * 2).Append(string.IsNullOrEmpty(obj.name) ? "(unnamed)" : obj.name)
                .Append(" [").Append(obj.GetType().Name).Append(']');
            if (!obj.visible || !obj.gearVisible)
            {
                text.Append(" hidden");
            }
            if (!string.IsNullOrEmpty(obj.text))
            {
                text.Append(" \"").Append(obj.text.Replace("\r", "\\r").Replace("\n", "\\n")).Append('"');
            }
            text.Append('\n');
            if (obj is GComponent component)
            {
                for (int i = 0; i < component.numChildren; i++)
                {
                    Append(text, component.GetChildAt(i), depth + 1);
                }
            }
        }

        /// <summary>A tap as the stage delivers it: touch begin and end, then the click, each bubbling up.</summary>
        private static void Click(GObject target)
        {
            Stage.inst.SetTouchTarget(target, 1);
            target.onTouchBegin.BubbleCall();
            target.onTouchEnd.BubbleCall();
            target.onClick.BubbleCall();
        }

        /// <summary>Typing into an input (a label's input is its "title" child): its text, then onChanged.</summary>
        private static void TypeInto(GObject target, string text)
        {
            GLabel label = target as GLabel;
            GObject title = label != null ? label.GetChild("title") : null;
            GTextInput input = (title ?? target) as GTextInput;
            if (input == null)
            {
                target.text = text;
                return;
            }
            input.text = text;
            input.onChanged.Call();
        }

        private static void Act(string path, Action<GObject> action)
        {
            GObject target = Find(path);
            if (target == null)
            {
                Console.WriteLine("no such object: " + path);
                return;
            }
            try
            {
                action(target);
            }
            catch (Exception e)
            {
                // As in the engine, an exception thrown by an input handler is logged and the frame goes on.
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Finds an object by its path of names from the root (the topmost match at each step); a
        /// step "#N" is the child at index N.
        /// </summary>
        public static GObject Find(string path)
        {
            GObject current = GRoot.inst;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var component = current as GComponent;
                if (component == null)
                {
                    return null;
                }
                current = null;
                int index;
                if (name.StartsWith("#") && int.TryParse(name.Substring(1), out index))
                {
                    // "#2": the child at index 2 (list items often share one name).
                    current = index >= 0 && index < component.numChildren ? component.GetChildAt(index) : null;
                }
                for (int i = component.numChildren - 1; i >= 0 && current == null; i--)
                {
                    if (component.GetChildAt(i).name == name)
                    {
                        current = component.GetChildAt(i);
                    }
                }
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }
}
