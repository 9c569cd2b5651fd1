// Stand-in for the 3D creation engine's runtime message (the engine is not here): an event that a
// running project hands to the scripts that wait for it.
namespace VeryFS.Creation.Runtime
{
    /// <summary>An event of a running project, read by scripts during the frame it was sent.</summary>
    public class Message
    {
        /// <summary>The object the message is about.</summary>
        public Object source;

        /// <summary>The name of the sender.</summary>
        public string senderName;

        /// <summary>The frame (context tick) the message was sent in.</summary>
        public int frame;
    }
}
