namespace Allabex.ASP.Serialization
{
    /// <summary>
    /// Объект, обладающий данным интерфейсом, способен сериализовать себя в 
    /// текстовое представление формата JSON.
    /// </summary>
    public interface IJsonSerializable
    {
        /// <summary>
        /// Returns the object as a JSON text.
        /// </summary>
        string JsonSerialize();
    }
}
