using System;

namespace HardwarePlugin.Core
{
    /// <summary>Something that ticks once a frame (a scene host that plugins can follow).</summary>
    public interface IHardwareFrameUpdateSource
    {
        /// <summary>Raised once every frame.</summary>
        event Action OnFrameUpdate;
    }
}
