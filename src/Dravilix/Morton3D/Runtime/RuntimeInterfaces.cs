/*
 * Declares small runtime contracts: an event payload of sender, type and data, loading and
 * playback state, and an integer ticket id.
 */
namespace Dravilix.Morton3D.Runtime
{
    public struct EventContext
    {
        public object sender;
        public string type;
        public object data;
    }

    public interface ILoadable
    {
        bool IsLoading { get; }
    }

    public interface IPlayable
    {
        void Play(string key, bool loop);
        void Stop();
        float Speed { get; set; }
        bool IsPlaying { get; }
        string CurrentKey { get; }
        bool IsLoop { get; }
    }

    public interface ITicket
    {
        int TicketId { get; }
    }
}
