/*
 * Contract for a serializer that holds its own data source and target, so Deserialize takes no
 * input and Serialize reports success instead of returning the result.
 */
namespace DRAREREX.Serialization
{
    public interface ISerializer<T>
    {
        bool Serialize(T value);
        T Deserialize();
    }
}
