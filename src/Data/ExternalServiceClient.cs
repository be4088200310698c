using Data.Abstractions;
using Data.Helpers;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Data
{
    public class ExternalServiceClient : IExternalServiceClient
    {
        private readonly HttpClient _httpClient = new HttpClient();

        public async Task<T> Get<T>(string url)
        {
            var response = await _httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();

            return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), JsonHelper.JsonSerializerOptions);
        }

        public async Task<(HttpStatusCode, TResponse)> Post<TRequest, TResponse>(string url, TRequest body)
        {
            var content = new StringContent(JsonSerializer.Serialize(body, JsonHelper.JsonSerializerOptions), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(url, content);
            var responseContent = await response.Content.ReadAsStringAsync();

            return (response.StatusCode, string.IsNullOrWhiteSpace(responseContent)
                ? default
                : JsonSerializer.Deserialize<TResponse>(responseContent, JsonHelper.JsonSerializerOptions));
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
