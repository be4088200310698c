using System;
using System.Net;
using System.Threading.Tasks;

namespace Data.Abstractions
{
    public interface IExternalServiceClient : IDisposable
    {
        Task<T> Get<T>(string url);
        Task<(HttpStatusCode, TResponse)> Post<TRequest, TResponse>(string url, TRequest body);
    }
}
