// Stand-in for Unity's UnityWebRequest: a real GET through HttpClient (which reads the http_proxy setting),
// run in the background; a path with no scheme, or a file:// URL, reads the file.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal long received, total = -1;

        public UnityWebRequest webRequest { get; internal set; }

        public override float progress
        {
            get { return isDone ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() => new HttpClient());

        public string url { get; private set; }
        public string method { get; } = "GET";
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(() => Fetch(op));
            return op;
        }

        async Task Fetch(UnityWebRequestAsyncOperation op)
        {
            try
            {
                if (!url.Contains("://") || url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    downloadHandler.data = File.ReadAllBytes(url.Contains("://") ? new Uri(url).LocalPath : url);
                else
                {
                    using (HttpResponseMessage response = await client.Value.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        int status = (int)response.StatusCode;
                        op.total = response.Content.Headers.ContentLength ?? -1;
                        var body = new MemoryStream();
                        using (Stream s = await response.Content.ReadAsStreamAsync())
                        {
                            var buffer = new byte[8192];
                            int n;
                            while ((n = await s.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                body.Write(buffer, 0, n);
                                Interlocked.Add(ref op.received, n);
                            }
                        }
                        downloadHandler.data = body.ToArray();
                        if (status >= 400) error = "HTTP/1.1 " + status + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            op.done = true;
        }

        /// <summary>
        /// An empty body here; in Unity, Dispose releases the request's native resources and its
        /// download handler.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// Returns a plain GET with the ordinary download handler, while Unity attaches a
        /// DownloadHandlerTexture that decodes the body into a texture.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri) { return UnityWebRequest.Get(uri); }
    }
}
