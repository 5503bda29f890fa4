// Stand-in for Unity's UnityWebRequest and WWW over real HTTP (System.Net.Http). A request runs to its
// end when sent, so the coroutine that waits on it resumes on the next frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
    public class UploadHandler : IDisposable {
        public byte[] data { get; protected set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
    public class DownloadHandler : IDisposable {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        /// <summary>
        /// The shared client gives up after 15 seconds, unlike Unity, where a request's timeout
        /// defaults to none.
        /// </summary>
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();
        /// <summary>
        /// Sends on the calling thread and blocks until the whole body is read, so isDone,
        /// responseCode and error are already set when this returns, unlike Unity, where the
        /// request runs in the background and finishes on a later frame.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() {
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            if (uploadHandler?.data != null) {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (headers.TryGetValue("Content-Type", out string type)) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (var h in headers) if (h.Key != "Content-Type") message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            try {
                using HttpResponseMessage response = client.Send(message);
                responseCode = (long)response.StatusCode;
                byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                if (downloadHandler != null) {
                    downloadHandler.data = body;
                    downloadHandler.isDone = true;
                }
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            } catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is AggregateException || e is InvalidOperationException) {
                error = e.GetBaseException().Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation();
        }
        public void Dispose() { }
    }
}

namespace UnityEngine {
    using UnityEngine.Networking;
    using TaskCanceledException = System.Threading.Tasks.TaskCanceledException;

    /// <summary>A GET that has finished by the time the coroutine yields on it.</summary>
    public class WWW : CustomYieldInstruction, IDisposable {
        readonly UnityWebRequest request;
        public WWW(string url) {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }
        public override bool keepWaiting => !isDone;
        public bool isDone => request.isDone;
        public string url => request.url;
        public string error => request.error;
        public byte[] bytes => request.downloadHandler.data ?? new byte[0];
        public string text => request.downloadHandler.text ?? "";
        public Texture2D texture {
            get {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                return tex;
            }
        }
        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
        public void Dispose() { }
    }
}
