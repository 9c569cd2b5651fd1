namespace Scripts.Hotfix
{
    /// <summary>A request that the IDE page makes of the app; it goes out as the notification <see cref="EventName"/>.</summary>
    public abstract class PageRequest
    {
        /// <summary>The notification the request is sent as (its body is the request).</summary>
        public abstract string EventName { get; }
    }
}
