// Stand-in for PureMVC's PureMVC.Patterns.Observer.Notification (no registry serves PureMVC for
// net10): a plain named message.
using PureMVC.Interfaces;

namespace PureMVC.Patterns.Observer
{
    public class Notification : INotification
    {
        public Notification(string name, object body = null, string type = null)
        {
            Name = name;
            Body = body;
            Type = type;
        }

        public string Name { get; }

        public object Body { get; set; }

        public string Type { get; set; }

        public override string ToString()
        {
            return "Notification Name: " + Name
                + "\nBody:" + (Body == null ? "null" : Body.ToString())
                + "\nType:" + (Type ?? "null");
        }
    }
}
