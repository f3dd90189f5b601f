/*
 * Runs a password-protected HTTP server for a web admin panel on port 1338, on a background
 * thread. GET and POST both pass IsAuthorized and then transmitPage. transmitPage answers the root
 * URL with a fixed "INIT" body, sends "/api/" URLs with the POST body to WebAPI, and serves every
 * other URL as a file under the app data path. Shutdown acts only on the server and thread that
 * Start created.
 */
using UnityEngine;
using System.Threading;
using Bend.Util;
using LitJson;
using System.Net;
using System.Text;
using System.IO;
using System.Security.Cryptography;

public class WebPanel
{
    static DelegatedHttpServer server;
    static Thread thread;

    public static void Start()
    {
        server = new DelegatedHttpServer(1338);

        server.onHandleGETRequest = onHandleGetRequest;
        server.onHandlePOSTRequest = onHandlePostRequest;

        // listen runs on its own thread, so the caller of Start does not wait on it.
        thread = new Thread(new ThreadStart(server.listen)); //create a thread that will listen to incoming requests
        thread.Start(); //Start Thread

        WebAPI.setup(); //Setup Access for API

    }

    static void transmitPage(HttpProcessor p, string inputData)
    {
        string url = p.http_url;

        if (url == string.Empty || url == "/")
        {
            p.writeSuccess("text/html");
            p.outputStream.WriteLine("INIT");

            return;
        }

        // Any URL under "/api/" goes to WebAPI with the request body; GET requests arrive here
        // with an empty string.
        if (url.StartsWith("/api/"))
        {
            WebAPI.call(p, inputData);
            return;
        }

        transmitResource(p, url);
    }

    public static void Shutdown()
    {
        if (server != null)
        {
            // The active flag is cleared before the listener is stopped. Each Join waits at most
            // 1000 ms, so Shutdown returns within about two seconds even if a thread is still
            // running.
            server.is_active = false;
            if (server.activeThread != null)
                server.activeThread.Join(1000);
            if (server.listener != null)
                server.listener.Stop();

        }
        if (thread != null)
        {
            thread.Join(1000);
        }
    }
    

    static void transmitResource(HttpProcessor p, string fullpath)
    {
        string extensionMimeType = string.Empty;
        int removeStartingSlashLength = 0;

        if (fullpath.StartsWith("/")) removeStartingSlashLength = 1;

        // Any path containing ".." is refused before a file path is built from it.
        if (fullpath.Contains(".."))
        {
            p.writeFailure();
            return;
        }

        // For the directory part, a leading slash is stripped and everything up to the last slash
        // is kept. For "/css/style.css", LastIndexOf("/") is 4, so Substring(1, 3) gives "css" and
        // filename is "style.css". For "/main.htm" the length is Max(0, -1) = 0, giving an empty
        // directory.
        string path = gc.system.appDataPath + SystemConfiguration.dataSlash + fullpath.Substring(removeStartingSlashLength, System.Math.Max(0, fullpath.LastIndexOf("/") - removeStartingSlashLength));
        string filename = fullpath.Substring(fullpath.LastIndexOf("/") + 1);

        if (File.Exists(path + "/" + filename))
        {
            Stream stream = File.OpenRead(path + "/" + filename);

            // Only these five file names get a MIME type; any other existing file is sent with an
            // empty content type.
            switch (filename)
            {
                case "jquery.js":
                    extensionMimeType = "text/javascript";
                    break;
                case "index.js":
                    extensionMimeType = "text/javascript";
                    break;
                case "main.htm":
                    extensionMimeType = "text/html";
                    break;
                case "style.css":
                    extensionMimeType = "text/css";
                    break;
                case "txf.js":
                    extensionMimeType = "text/javascript";
                    break;
                default:
                    break;
            }

            p.writeSuccess(extensionMimeType);

            // The two script files are copied as raw bytes to the underlying stream and flushed.
            // Every other file is read whole as text and written through the text writer.
            if (filename == "jquery.js" || filename == "index.js")
            {
                WebPanel.CopyStream(stream, p.outputStream.BaseStream);
                p.outputStream.Flush();
            }
            else
            {
                var reader = new StreamReader(stream);
                p.outputStream.Write(reader.ReadToEnd());
            }
        }
        else
        {
            p.writeFailure();
        }
    }

    public static void CopyStream(Stream input, Stream output)
    {
        // Copies in 32 KB chunks until Read returns 0 at the end of input. Nothing is flushed
        // here; transmitResource flushes after calling it.
        byte[] buffer = new byte[32768];
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
    }

    static void onHandleGetRequest(HttpProcessor p)
    {
        if (!IsAuthorized(p)) return;

        transmitPage(p, string.Empty);
    }

    static void onHandlePostRequest(HttpProcessor p, string inputData)
    {
        if (!IsAuthorized(p)) return;

        transmitPage(p, inputData);
    }

    /// <summary>
    /// The header has "Basic " removed and is Base64-decoded as UTF-8. The result must equal a
    /// colon followed by the configured password, which means an empty user name. With password
    /// "abc", the client must send ":abc" encoded.
    /// </summary>
    static bool IsAuthorized(HttpProcessor p)
    {
        string authorization = string.Empty;
        // get authentication info
        if (p.httpHeaders.ContainsKey("Authorization"))
        {
            authorization = p.httpHeaders["Authorization"] as string;
            authorization = authorization.Replace("Basic ", string.Empty);
            var bytes = System.Convert.FromBase64String(authorization);

            authorization = System.Text.Encoding.UTF8.GetString(bytes);
        }

        if (authorization != ":" + EGame.i.getSettings().password)
        {
            // On failure, a raw 401 with a Basic challenge is written directly, and false keeps
            // the handler from sending a page.
            p.outputStream.WriteLine("HTTP/1.0 401 Access Denied");
            p.outputStream.WriteLine("WWW-Authenticate: Basic realm=\"EmptyEpsilon GM Server\"");
            p.outputStream.WriteLine("Connection: close");
            p.outputStream.WriteLine("");

            return false;
        }

        return true;
    }

}
