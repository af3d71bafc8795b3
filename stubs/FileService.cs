// Stand-in for the file-download web service and the meeting pages: a small HttpListener on 127.0.0.1 (port from the
// svcUri_Base setting) serving files from a folder. GET /FileDownload?downloadResourceType='T'&fileName='F'&
// additionalPathExtension='P' (Basic credentials UserName_Base/Password_Base) returns <folder>/T/P/F; any other GET or
// HEAD (the meeting pages under siamorgmtgbaseurl) returns <folder>/<path>; 404 when there is no such file.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs
{
    public static class FileService
    {
        public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
        static HttpListener listener;
        static string user, password;

        /// <summary>Starts listening (once) on the port of svcUri_Base, with the credentials of the settings.</summary>
        public static void Start()
        {
            if (listener != null) return;
            user = ConfigurationManager.AppSettings["UserName_Base"];
            password = ConfigurationManager.AppSettings["Password_Base"];
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + new Uri(ConfigurationManager.AppSettings["svcUri_Base"]).Port + "/");
            listener.AuthenticationSchemeSelectorDelegate = r => r.Url.AbsolutePath.StartsWith("/FileDownload", StringComparison.OrdinalIgnoreCase) ? AuthenticationSchemes.Basic : AuthenticationSchemes.Anonymous;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Stop()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
        }

        /// <summary>Puts a file in the served folder; path relative to it, e.g. "DCDFiles/1001/guide.pdf" or "meetings/an24".</summary>
        public static void Put(string path, byte[] content)
        {
            string file = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
        }

        static void Serve()
        {
            HttpListener l = listener;
            while (l.IsListening)
            {
                HttpListenerContext c;
                try { c = l.GetContext(); }
                catch (Exception) { return; }
                try { Answer(c); }
                catch (Exception) { c.Response.StatusCode = 500; }
                c.Response.Close();
            }
        }

        static void Answer(HttpListenerContext c)
        {
            string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/');
            if (path.Equals("FileDownload", StringComparison.OrdinalIgnoreCase))
            {
                HttpListenerBasicIdentity who = c.User == null ? null : c.User.Identity as HttpListenerBasicIdentity;
                if (who == null || who.Name != user || who.Password != password)
                {
                    c.Response.StatusCode = 401;
                    return;
                }
                path = Path.Combine(Value(c, "downloadResourceType"), Value(c, "additionalPathExtension"), Value(c, "fileName"));
            }
            string file = Path.GetFullPath(Path.Combine(Folder, path));
            if (!file.StartsWith(Folder, StringComparison.Ordinal) || !File.Exists(file))
            {
                c.Response.StatusCode = 404;
                return;
            }
            byte[] content = File.ReadAllBytes(file);
            c.Response.ContentLength64 = content.Length;
            if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(content, 0, content.Length);
        }

        static string Value(HttpListenerContext c, string name)
        {
            return (c.Request.QueryString[name] ?? "").Trim('\'');
        }
    }
}
