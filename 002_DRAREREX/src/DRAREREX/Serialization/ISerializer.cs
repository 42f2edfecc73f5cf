/*
 * Contract for a serializer that holds its own text: Serialize stores the value as text, and
 * Deserialize reads it back.
 */
namespace DRAREREX.Serialization
{
    public interface ISerializer<T>
    {
        bool Serialize(T value);
        T Deserialize();
    }
}
