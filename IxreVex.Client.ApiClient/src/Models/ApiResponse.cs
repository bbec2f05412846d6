using System.Net;

namespace IxreVex.Client.ApiClient.Models
{
    /// <summary>
    /// A response's status with its body deserialized, as BaseApiClient returns it.
    /// </summary>
    public class ApiResponse<T>
    {
        public HttpStatusCode StatusCode { get; set; }
        public T Content { get; set; }
    }
}
