/*
 * Generic contract that writes a T, reporting success as a bool, and reads one back.
 */
using System;

namespace DRAREREX.Serialization
{
    /// <summary>
    /// Interface for serializer class
    /// </summary>
    /// <typeparam name="T">Type of serialized object</typeparam>
    public interface ISerializer<T>
    {
        bool Serialize(T value);

        T Deserialize();
    }
}
