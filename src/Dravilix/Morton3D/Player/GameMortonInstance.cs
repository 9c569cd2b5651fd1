namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Hands out the ids of objects (such as questions) created while a course runs, above every
    /// id already taken.
    /// </summary>
    public class GameMortonInstance
    {
        private int _currentId;

        /// <summary>The instance of the running course.</summary>
        public static GameMortonInstance Default { get; } = new GameMortonInstance();

        /// <summary>The next free id (taking it).</summary>
        public int GetNextId()
        {
            return ++_currentId;
        }

        /// <summary>The last id taken.</summary>
        public int GetCurrentId()
        {
            return _currentId;
        }

        /// <summary>Marks every id up to <paramref name="baseId"/> as taken.</summary>
        public void InitBaseId(int baseId)
        {
            _currentId = baseId;
        }
    }
}
