// Stand-in for the studio's news host: serves the notification lines and image from files on this machine over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class NewsServer : IDisposable
{
	readonly TcpListener listener;
	readonly string linesFile;
	readonly string imageFile;

	public int port
	{
		get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
	}

	public NewsServer(int port, string linesFile, string imageFile)
	{
		this.linesFile = linesFile;
		this.imageFile = imageFile;
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		try
		{
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					try
					{
						Answer(client.GetStream());
					}
					catch (IOException)
					{
					}
				}
			}
		}
		catch (SocketException)
		{
		}
	}

	void Answer(NetworkStream stream)
	{
		StreamReader reader = new StreamReader(stream, Encoding.ASCII);
		string path = reader.ReadLine().Split(' ')[1].Split('?')[0];
		while (!string.IsNullOrEmpty(reader.ReadLine()))
		{
		}
		string file = path == "/apps/notifications.php" ? linesFile : path == "/apps/" + Path.GetFileName(imageFile) ? imageFile : null;
		byte[] body = file != null ? File.ReadAllBytes(file) : new byte[0];
		stream.Write(Encoding.ASCII.GetBytes((file != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
		stream.Write(body);
	}

	public void Dispose()
	{
		listener.Stop();
	}

	public static void Main(string[] args)
	{
		if (args.Length < 3)
		{
			Console.WriteLine("usage: NewsServer PORT LINES_FILE IMAGE_FILE");
			return;
		}
		using (NewsServer server = new NewsServer(int.Parse(args[0]), args[1], args[2]))
		{
			Console.WriteLine("News server on http://127.0.0.1:" + server.port + "/apps/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
