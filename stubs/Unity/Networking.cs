// Stand-in for UnityEngine.Networking: file:// requests are served from disk (audio decoded for real:
// WAV here, Ogg Vorbis through NVorbis); any other address fails with a connection error, since the
// stand-in has no network.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        internal virtual void Complete(byte[] bytes) { m_Data = bytes; isDone = true; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text; }
    public class DownloadHandlerFile : DownloadHandler { readonly string m_Path; public DownloadHandlerFile(string path) { m_Path = path; } internal override void Complete(byte[] bytes) { base.Complete(bytes); File.WriteAllBytes(m_Path, bytes); } }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// The readable argument is ignored, so every texture from this handler is decoded from the
        /// loaded bytes regardless of it.
        /// </summary>
        Texture2D m_Tex; public DownloadHandlerTexture() { } public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture => m_Tex;
        internal override void Complete(byte[] bytes) { base.Complete(bytes); m_Tex = new Texture2D(2, 2); if (!m_Tex.LoadImage(bytes)) error = "Failed to decode image"; }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Uri; readonly AudioType m_Type; AudioClip m_Clip;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Uri = url; m_Type = audioType; }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.AbsoluteUri, audioType) { }
        /// <summary>
        /// streamAudio and compressed are stored but never read: the clip is always fully decoded
        /// into float samples up front, unlike Unity, which can stream or keep compressed data.
        /// </summary>
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }
        public AudioClip audioClip => m_Clip;
        internal override void Complete(byte[] bytes)
        {
            base.Complete(bytes);
            // The decoder picks WAV or Ogg Vorbis by the leading bytes of the data, not by m_Type;
            // the requested type only chooses the error text when neither matches.
            try { m_Clip = AudioDecoder.Decode(bytes, m_Type, Path.GetFileNameWithoutExtension(new Uri(m_Uri).LocalPath)); }
            catch (Exception e) { error = e.Message; m_Clip = null; }
            if (m_Clip == null && error == null) error = "Unable to decode audio";
        }
        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAudioClip h)) throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerAudioClip");
            return h.audioClip;
        }
    }
    public class UploadHandler : IDisposable { public byte[] data { get; protected set; } public string contentType { get; set; } public void Dispose() { } }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class CertificateHandler : IDisposable { public void Dispose() { } }

    public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbHEAD = "HEAD", kHttpVerbDELETE = "DELETE";
        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        /// <summary>
        /// Stored but never read: requests here complete at once, so a timeout can never fire.
        /// </summary>
        public int timeout { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        /// <summary>
        /// Progress is only ever 0 or 1, since a request finishes inside SendWebRequest.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        readonly System.Collections.Generic.Dictionary<string, string> m_Headers = new System.Collections.Generic.Dictionary<string, string>();
        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;
        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the received response headers.
        /// </summary>
        public string GetResponseHeader(string name) => null;
        /// <summary>
        /// Runs to completion before returning, so isDone is already true on the returned
        /// operation, unlike Unity's background request. Method, request headers and uploadHandler
        /// are ignored, and a second call simply reads again, where Unity throws.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            try
            {
                Uri u;
                if (!Uri.TryCreate(url, UriKind.Absolute, out u)) { Fail(Result.ConnectionError, "Cannot resolve destination host", 0); }
                else if (u.IsFile)
                {
                    var path = u.LocalPath;
                    if (!File.Exists(path)) Fail(Result.ConnectionError, "Cannot connect to destination host", 0);
                    else
                    {
                        var bytes = File.ReadAllBytes(path);
                        responseCode = 200;
                        (downloadHandler ??= new DownloadHandlerBuffer()).Complete(bytes);
                        if (downloadHandler.error != null) Fail(Result.DataProcessingError, downloadHandler.error, 200);
                        else result = Result.Success;
                    }
                }
                else Fail(Result.ConnectionError, "Cannot connect to destination host", 0);
            }
            catch (Exception e) { Fail(Result.ConnectionError, e.Message, 0); }
            isDone = true; op.Complete();
            return op;
        }
        void Fail(Result r, string e, long code) { result = r; error = e; responseCode = code; }
        /// <summary>
        /// Has no effect after SendWebRequest, because isDone is already true by then.
        /// </summary>
        public void Abort() { if (!isDone) { isDone = true; Fail(Result.ConnectionError, "Request aborted", 0); } }
        public void Dispose() { if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose(); }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
    }
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType) => GetAudioClip(uri.AbsoluteUri, audioType);
    }
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    internal static class AudioDecoder
    {
        internal static AudioClip Decode(byte[] bytes, AudioType type, string name)
        {
            if (bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE") return Wav(bytes, name);
            if (bytes.Length >= 4 && Encoding.ASCII.GetString(bytes, 0, 4) == "OggS") return Ogg(bytes, name);
            if (type == AudioType.WAV) throw new InvalidDataException("Not a WAV file");
            if (type == AudioType.OGGVORBIS) throw new InvalidDataException("Not an Ogg Vorbis file");
            throw new InvalidDataException("Unsupported audio data");
        }
        static AudioClip Ogg(byte[] bytes, string name)
        {
            using var reader = new NVorbis.VorbisReader(new MemoryStream(bytes), true);
            int ch = reader.Channels, rate = reader.SampleRate;
            var all = new System.Collections.Generic.List<float>();
            var buf = new float[4096 * ch];
            int n;
            while ((n = reader.ReadSamples(buf, 0, buf.Length)) > 0) for (int i = 0; i < n; i++) all.Add(buf[i]);
            int frames = all.Count / ch;
            if (frames == 0) throw new InvalidDataException("Ogg Vorbis file has no samples");
            var clip = AudioClip.Create(name, frames, ch, rate, false);
            clip.SetData(all.ToArray(), 0);
            return clip;
        }
        static AudioClip Wav(byte[] b, string name)
        {
            int pos = 12, ch = 1, rate = 44100, bits = 16, fmt = 1; int dataStart = -1, dataLen = 0;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4); int len = BitConverter.ToInt32(b, pos + 4); int body = pos + 8;
                if (id == "fmt ") { fmt = BitConverter.ToUInt16(b, body); ch = BitConverter.ToUInt16(b, body + 2); rate = BitConverter.ToInt32(b, body + 4); bits = BitConverter.ToUInt16(b, body + 14); if (fmt == 0xFFFE && len >= 26) fmt = BitConverter.ToUInt16(b, body + 24); }
                else if (id == "data") { dataStart = body; dataLen = Math.Min(len, b.Length - body); break; }
                pos = body + len + (len & 1);
            }
            if (dataStart < 0) throw new InvalidDataException("WAV file has no data chunk");
            int bps = bits / 8; int count = dataLen / bps; var s = new float[count];
            for (int i = 0; i < count; i++)
            {
                int o = dataStart + i * bps;
                s[i] = fmt == 3 && bits == 32 ? BitConverter.ToSingle(b, o)
                     : bits == 8 ? (b[o] - 128) / 128f
                     : bits == 16 ? BitConverter.ToInt16(b, o) / 32768f
                     : bits == 24 ? ((b[o] | b[o + 1] << 8 | (sbyte)b[o + 2] << 16)) / 8388608f
                     : BitConverter.ToInt32(b, o) / 2147483648f;
            }
            int frames = count / Math.Max(1, ch);
            if (frames == 0) throw new InvalidDataException("WAV file has no samples");
            var clip = AudioClip.Create(name, frames, ch, rate, false);
            clip.SetData(s, 0);
            return clip;
        }
    }
}
