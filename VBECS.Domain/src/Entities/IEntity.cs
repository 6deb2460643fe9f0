namespace VBECS.Domain.Entities
{
    /// <summary>
    /// An object known by its id
    /// </summary>
    public interface IEntity<out TKey>
    {
        /// <summary>
        /// Key that identifies the object regardless of its other values.
        /// </summary>
        TKey Id { get; }
    }

    /// <summary>
    /// An object known by its values
    /// </summary>
    public interface IValueObject
    {
    }
}
