namespace Scripts.Hotfix
{
    /// <summary>The game server's databases that a <see cref="Skynet"/> request is addressed to.</summary>
    public enum RedisDb
    {
        /// <summary>The course player's database: courses, units, progress and scores.</summary>
        MortonDB,
    }
}
