// Stand-in for Unity's UnityEngine.SerializeField (the engine is not here): marks a private field as serialised.
using System;

namespace UnityEngine
{
    /// <summary>Serialise this private field.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
