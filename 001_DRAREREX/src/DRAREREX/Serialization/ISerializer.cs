namespace DRAREREX.Serialization
{
    /// <summary>
    /// Интерфейс сериализатора.
    /// </summary>
    /// <typeparam name="T">Тип сериализуемого объекта.</typeparam>
    public interface ISerializer<T>
    {
        /// <summary>
        /// Сериализация.
        /// </summary>
        /// <param name="value">Объект для сериализации.</param>
        /// <returns>true, если была произведена сериализация.</returns>
        bool Serialize(T value);

        /// <summary>
        /// Десериализация.
        /// </summary>
        /// <returns>Десериализованный объект.</returns>
        T Deserialize();
    }
}
