using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Bend.Util
{
	// one HTTP/1.x request on a connection: reads the request line, headers and body, hands it to the
	// server's handler, which writes the answer through outputStream; then the connection closes
	public class HttpProcessor
	{
		public TcpClient socket;
		public DelegatedHttpServer srv;

		public string http_method;
		public string http_url;
		public string http_protocol_versionstring;
		public Hashtable httpHeaders = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public StreamWriter outputStream;
		private Stream inputStream;

		public HttpProcessor(TcpClient s, DelegatedHttpServer srv)
		{
			this.socket = s;
			this.srv = srv;
		}

		public void process()
		{
			try
			{
				inputStream = socket.GetStream();
				outputStream = new StreamWriter(new BufferedStream(socket.GetStream()));
				outputStream.NewLine = "\r\n";

				string[] request = streamReadLine(inputStream).Split(' ');
				if (request.Length != 3)
					throw new Exception("invalid http request line");
				http_method = request[0].ToUpper();
				http_url = request[1];
				http_protocol_versionstring = request[2];

				string line;
				while ((line = streamReadLine(inputStream)) != string.Empty)
				{
					int colon = line.IndexOf(':');
					if (colon > 0)
						httpHeaders[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}

				if (http_method == "GET")
				{
					srv.onHandleGETRequest(this);
				}
				else if (http_method == "POST")
				{
					int length = 0;
					if (httpHeaders.ContainsKey("Content-Length"))
						length = int.Parse((string)httpHeaders["Content-Length"]);
					byte[] body = new byte[length];
					int read = 0;
					while (read < length)
					{
						int n = inputStream.Read(body, read, length - read);
						if (n == 0) break;
						read += n;
					}
					srv.onHandlePOSTRequest(this, Encoding.UTF8.GetString(body, 0, read));
				}
				else
				{
					writeFailure();
				}
				outputStream.Flush();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log("web panel request failed: " + e.Message);
			}
			finally
			{
				socket.Close();
			}
		}

		private static string streamReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) != '\n')
			{
				if (c == -1)
					throw new IOException("connection closed");
				if (c != '\r')
					line.Append((char)c);
			}
			return line.ToString();
		}

		public void writeSuccess(string content_type)
		{
			outputStream.WriteLine("HTTP/1.0 200 OK");
			outputStream.WriteLine("Content-Type: " + content_type);
			outputStream.WriteLine("Connection: close");
			outputStream.WriteLine("");
			outputStream.Flush();
		}

		public void writeFailure()
		{
			outputStream.WriteLine("HTTP/1.0 404 File not found");
			outputStream.WriteLine("Connection: close");
			outputStream.WriteLine("");
			outputStream.Flush();
		}
	}
}
