/*
 * Contract for serializers that hold their own data, as XmlStringSerializer holds its XML string.
 */
namespace DRAREREX.Serialization
{
	public interface ISerializer<T>
	{
		bool Serialize(T value);
		T Deserialize();
	}
}
