// Stand-in for Unity (headless): UnityWebRequest over real HTTP (HttpClient). The environment variable
// UNITY_URL_MAP = "prefix=replacement[;prefix=replacement]" rewrites the start of a request's URL, so a
// service the scripts name can be pointed at a local server.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    /// <summary>Done (on the loop) when the HTTP call has finished.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        /// <summary>
        /// Every request shares this one client with a 30-second timeout, unlike Unity, whose
        /// UnityWebRequest.timeout defaults to 0, meaning no timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly HttpRequestMessage request;

        public UnityWebRequest(string url, string method)
        {
            this.url = url; this.method = method;
            request = new HttpRequestMessage(new HttpMethod(method), MapUrl(url));
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };

        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => result != Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public void SetRequestHeader(string name, string value)
        {
            if (!request.Headers.TryAddWithoutValidation(name, value)) Debug.LogError($"Invalid request header: {name}");
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    using var response = await client.SendAsync(request);
                    responseCode = (long)response.StatusCode;
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    if (downloadHandler != null) downloadHandler.data = bytes;
                    if (!response.IsSuccessStatusCode) { error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; result = Result.ProtocolError; }
                    else result = Result.Success;
                }
                catch (Exception e) { error = e.InnerException?.Message ?? e.Message; result = Result.ConnectionError; }
                HeadlessHost.Post(() => op.Complete());
            });
            return op;
        }

        public void Dispose() => request.Dispose();

        /// <summary>Rewrites url by the first UNITY_URL_MAP prefix it starts with.</summary>
        internal static string MapUrl(string url)
        {
            var map = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            if (string.IsNullOrEmpty(map)) return url;
            foreach (var pair in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal)) return pair.Substring(eq + 1) + url.Substring(eq);
            }
            return url;
        }
    }
}
