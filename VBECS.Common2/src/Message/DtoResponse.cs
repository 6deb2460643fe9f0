namespace VBECS.Common2.Message
{
    /// <summary>
    /// The envelope of a service call result: the result and the <see cref="Response"/> carrying the exception, warnings and notices.
    /// </summary>
    public class DtoResponse<T> : IDtoResponseEnvelop<T>
    {
        public DtoResponse()
        {
            Response = new Response();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so Response is never null, even when the result
        /// is null.
        /// </summary>
        public DtoResponse(T result)
            : this()
        {
            Result = result;
        }

        public Response Response { get; }
        public T Result { get; }
    }
}
