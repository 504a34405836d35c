// Small working replacement (not the real services) of the web servers the scripts call: the IP check
// page IPRestriction reads, the country lookup, and the video host's playback-link endpoint that
// ContentManager.GetStreamLink asks. One HTTP server on 127.0.0.1, started by the host; requests are
// answered on a background thread, so a script blocking the loop on a request still gets its answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace WebServices
{
    /// <summary>
    /// Routes: GET /ip → "&lt;html&gt;&lt;body&gt;Current IP Address: ADDR&lt;/body&gt;&lt;/html&gt;" with the caller's address;
    /// GET /country/{ip} → the plain country code from the table ("*" is the fallback entry; else 404);
    /// GET /me/videos/{id}/m3u8_playback → {"m3u8_playback_url": url} when Authorization is
    /// "Bearer {videoHostKey}" and id is in the table, else {"error": ...} with 401 / 404.
    /// </summary>
    public static class LocalWebServices
    {
        static HttpListener _listener;
        static Thread _thread;
        static Dictionary<string, string> _countries = new Dictionary<string, string>();
        static Dictionary<string, string> _links = new Dictionary<string, string>();
        static string _key;

        /// <summary>"http://127.0.0.1:PORT" while running, else null.</summary>
        public static string BaseUrl { get; private set; }

        /// <summary>Starts serving on http://127.0.0.1:port/ (stopping a previous server). The JSON files
        /// are {ip: countryCode} and {videoId: playbackUrl}; a null path is an empty table.</summary>
        public static void Start(int port, string countriesJsonPath, string playbackLinksJsonPath, string videoHostKey)
        {
            Stop();
            _countries = Load(countriesJsonPath);
            _links = Load(playbackLinksJsonPath);
            _key = videoHostKey;
            BaseUrl = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            HttpListener listener = _listener;
            _thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "LocalWebServices" };
            _thread.Start();
        }

        public static void Stop()
        {
            if (_listener == null) return;
            try { _listener.Close(); } catch (ObjectDisposedException) { }
            _thread.Join(2000);
            _listener = null;
            _thread = null;
            BaseUrl = null;
        }

        static Dictionary<string, string> Load(string path) =>
            string.IsNullOrEmpty(path) ? new Dictionary<string, string>()
                : JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();

        static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine("LocalWebServices: " + e.Message); }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            int status = 200;
            string type = "text/plain";
            string body;

            if (parts.Length == 1 && parts[0] == "ip")
            {
                type = "text/html";
                body = "<html><head><title>Current IP Check</title></head><body>Current IP Address: "
                    + context.Request.RemoteEndPoint.Address + "</body></html>";
            }
            else if (parts.Length == 2 && parts[0] == "country")
            {
                string ip = Uri.UnescapeDataString(parts[1]);
                if (!_countries.TryGetValue(ip, out body) && !_countries.TryGetValue("*", out body))
                {
                    status = 404;
                    body = "Not found";
                }
            }
            else if (parts.Length == 4 && parts[0] == "me" && parts[1] == "videos" && parts[3] == "m3u8_playback")
            {
                type = "application/json";
                var answer = new Dictionary<string, string>();
                if (context.Request.Headers["Authorization"] != "Bearer " + _key)
                {
                    status = 401;
                    answer["error"] = "Unauthorized: a valid bearer token is required.";
                }
                else if (!_links.TryGetValue(parts[2], out string url))
                {
                    status = 404;
                    answer["error"] = "The requested video couldn't be found.";
                }
                else answer["m3u8_playback_url"] = url;
                body = JsonConvert.SerializeObject(answer);
            }
            else
            {
                status = 404;
                body = "Not found";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
