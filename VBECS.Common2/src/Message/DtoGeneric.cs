namespace VBECS.Common2.Message
{
    /// <summary>
    /// Wraps a single value that is not itself a <see cref="DtoBase"/> so that a service can return it.
    /// </summary>
    public class DtoGeneric<T> : DtoBase
    {
        /// <summary>
        /// Lets scalars such as bool or Guid? travel as a DtoBase result.
        /// </summary>
        public DtoGeneric(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
