/*
 * Defines read access to keyed configuration values. Each typed reader has a form with a fallback
 * and a form without one. Read and ReadArray return nested sections, and IConditionExpression
 * exposes a single boolean.
 */
namespace Dravilix.Morton3D.Player.Config
{
    public interface IConditionExpression
    {
        bool ConditionValue { get; }
    }

    public interface IConfig
    {
        /// <summary>
        /// Has and isNull let a caller check a key before using a reader that has no fallback.
        /// </summary>
        bool Has(string key);
        bool ReadBool(string key);
        bool ReadBool(string key, bool defaultValue);
        int ReadInt(string key);
        int ReadInt(string key, int defaultValue);
        long ReadLong(string key);
        long ReadLong(string key, long defaultValue);
        int[] ReadIntArray(string key);
        float ReadSingle(string key);
        float ReadSingle(string key, float defaultValue);
        string ReadString(string key);
        string ReadString(string key, string defaultValue);
        string[] ReadStringArray(string key);
        string[] ReadStringArray(string key, string[] defaultValue);
        IConfig Read(string key);
        IConfig[] ReadArray(string key);
        bool isNull(string key);
        string ToString();
    }
}
