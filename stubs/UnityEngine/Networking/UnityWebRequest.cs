// Stand-in for the Unity engine's UnityWebRequest: real HTTP through HttpClient, file:// reads, polled isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = true, AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        volatile bool done, aborted;
        long received, expected;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) : this(uri.ToString(), method) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(uri.ToString(), method, downloadHandler, uploadHandler) { }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// This stub never consults the certificate handler; Unity calls its ValidateCertificate on
        /// HTTPS connections when one is set.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        /// <summary>
        /// Ignored by Dispose in this stub; Unity disposes the certificate handler when this is
        /// true.
        /// </summary>
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        /// <summary>
        /// Ignored in this stub, where the HttpClient handler's own redirect cap applies; Unity
        /// fails the request past this many redirects.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// This and useHttpContinue are stored but never read by this stub.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool isModifiable => operation == null;

        public bool isDone => done;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public ulong uploadedBytes => (ulong)(uploadHandler?.data?.Length ?? 0);
        public float downloadProgress => done ? 1f : expected > 0 ? (float)Interlocked.Read(ref received) / expected : -1f;
        /// <summary>
        /// Only 0 or 1 here; Unity reports fractional upload progress while the body is being sent.
        /// </summary>
        public float uploadProgress => done || operation != null && received > 0 ? 1f : 0f;
        [Obsolete] public bool isNetworkError => result == Result.ConnectionError;
        [Obsolete] public bool isHttpError => result == Result.ProtocolError;

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out string v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be modified.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Run);
            return operation;
        }

        [Obsolete] public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (done) return;
            aborted = true;
            cancel.Cancel();
        }

        public void Dispose()
        {
            aborted = true;
            cancel.Cancel();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        async Task Run()
        {
            try
            {
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri target)) { Finish(Result.ConnectionError, "Cannot resolve destination host", 0); return; }
                if (target.IsFile) await ReadFile(target.LocalPath);
                else await Http(target);
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout", 0);
            }
            catch (HttpRequestException e)
            {
                Finish(Result.ConnectionError, e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused
                    ? "Cannot connect to destination host" : "Cannot resolve destination host", 0);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Finish(Result.DataProcessingError, e.Message, responseCode);
            }
        }

        async Task ReadFile(string path)
        {
            if (!File.Exists(path)) { Finish(Result.ConnectionError, "Cannot connect to destination host", 0); return; }
            byte[] bytes = await File.ReadAllBytesAsync(path, cancel.Token);
            expected = bytes.Length;
            Deliver(bytes, bytes.Length);
            Finish(Result.Success, null, 200);
        }

        async Task Http(Uri target)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler?.data != null && method != kHttpVerbGET && method != kHttpVerbHEAD)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                if (!string.IsNullOrEmpty(type) && MediaTypeHeaderValue.TryParse(type, out MediaTypeHeaderValue parsed)) message.Content.Headers.ContentType = parsed;
                else if (!string.IsNullOrEmpty(type)) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (var h in requestHeaders)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (!message.Headers.UserAgent.Any()) message.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/2021.3 (UnityWebRequest/1.0)");

            using HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
            responseCode = (long)response.StatusCode;
            responseHeaders = response.Headers.Concat(response.Content.Headers).GroupBy(h => h.Key).ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(x => x.Value)), StringComparer.OrdinalIgnoreCase);
            expected = response.Content.Headers.ContentLength ?? 0;
            if (expected > 0) downloadHandler?.ReceiveContentLength((ulong)expected);
            using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
            {
                var buffer = new byte[81920];
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0) Deliver(buffer, n);
            }
            if (responseCode >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase, responseCode);
            else Finish(Result.Success, null, responseCode);
        }

        void Deliver(byte[] data, int length)
        {
            Interlocked.Add(ref received, length);
            if (downloadHandler != null && !downloadHandler.Receive(data, length))
                throw new IOException("The download handler refused the data");
        }

        void Finish(Result outcome, string message, long code)
        {
            if (done) return;
            if (outcome != Result.Success) downloadHandler?.Abort();
            else
            {
                string handlerError = downloadHandler?.Complete();
                if (handlerError != null) { outcome = Result.DataProcessingError; message = handlerError; }
            }
            result = outcome;
            error = message;
            responseCode = code;
            done = true;
            operation.CompleteFromAnyThread();
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });

        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) => Put(uri.ToString(), bodyData);

        /// <summary>As in the engine, a string body is URL-escaped and sent as a form.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] body = string.IsNullOrEmpty(postData) ? null : System.Text.Encoding.UTF8.GetBytes(EscapeURL(postData));
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                request.uploadHandler = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => Post(uri, multipartFormSections, GenerateBoundary());

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(body) { contentType = "multipart/form-data; boundary=" + System.Text.Encoding.UTF8.GetString(boundary) });
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var f in formFields) form.AddField(f.Key, f.Value);
            return Post(uri, form);
        }

        public static byte[] GenerateBoundary() => System.Text.Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N"));

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string b = System.Text.Encoding.UTF8.GetString(boundary);
            using var body = new MemoryStream();
            void Write(string s) { byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s); body.Write(bytes, 0, bytes.Length); }
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                Write("--" + b + "\r\n");
                string disposition = "form-data; name=\"" + section.sectionName + "\"" + (section.fileName != null ? "; filename=\"" + section.fileName + "\"" : "");
                Write("Content-Disposition: " + disposition + "\r\n");
                if (section.contentType != null) Write("Content-Type: " + section.contentType + "\r\n");
                Write("\r\n");
                body.Write(section.sectionData, 0, section.sectionData.Length);
                Write("\r\n");
            }
            Write("--" + b + "--\r\n");
            return body.ToArray();
        }

        /// <summary>
        /// Unity returns the URL-encoded form as bytes; this stub hands back the same dictionary
        /// unchanged.
        /// </summary>
        public static Dictionary<string, string> SerializeSimpleForm(Dictionary<string, string> formFields) => formFields;

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data) : this(name, System.Text.Encoding.UTF8.GetBytes(data ?? ""), null) { }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(string name, byte[] data, string contentType) { sectionName = name; sectionData = data; this.contentType = contentType; }
        public MultipartFormDataSection(string data) : this(null, data) { }
        public MultipartFormDataSection(byte[] data) : this(null, data, null) { }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name ?? "file"; sectionData = data; this.fileName = fileName ?? "file.dat"; this.contentType = contentType ?? "application/octet-stream";
        }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public MultipartFormFileSection(string name, string data, System.Text.Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? System.Text.Encoding.UTF8).GetBytes(data ?? ""), fileName, "text/plain; charset=" + (dataEncoding ?? System.Text.Encoding.UTF8).WebName) { }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }
}
