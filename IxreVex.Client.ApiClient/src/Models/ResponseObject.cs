namespace IxreVex.Client.ApiClient.Models
{
    /// <summary>
    /// The gateway's wrapper around a single result.
    /// </summary>
    public class ResponseObject<T>
    {
        public T Data { get; set; }
    }
}
