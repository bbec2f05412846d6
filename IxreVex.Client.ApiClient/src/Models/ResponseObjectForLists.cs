namespace IxreVex.Client.ApiClient.Models
{
    /// <summary>
    /// The gateway's wrapper around a list of results.
    /// </summary>
    public class ResponseObjectForLists<T>
    {
        public List<T> Data { get; set; }
    }
}
