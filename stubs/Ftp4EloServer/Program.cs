// Stand-in for the Ftp4Elo server's part that the client talks to, on HttpListener:
// GET /config.zip zips CONFIGDIR's files on each request; PUT /path stores the body under UPLOADDIR,
// with the Basic credentials of ServerConfig.xml's HttpServer account when it names one (401 otherwise).
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Ftp4EloServer
{
	public static class Program
	{
		/// <summary>
		/// Ftp4EloServer.exe CONFIGDIR UPLOADDIR [PORT]
		/// </summary>
		public static void Main(string[] args)
		{
			string configDir = args[0], uploadDir = args[1];
			HttpListener listener = new HttpListener();
			string prefix = $"http://+:{(args.Length > 2 ? args[2] : "8040")}/";
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Listening on " + prefix);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context, configDir, uploadDir);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		static void Handle(HttpListenerContext context, string configDir, string uploadDir)
		{
			HttpListenerRequest request = context.Request;
			string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
			Console.WriteLine(request.HttpMethod + " " + path);
			if (request.HttpMethod == "GET" && path == "/config.zip")
			{
				byte[] zip = Zip(configDir);
				context.Response.OutputStream.Write(zip, 0, zip.Length);
				return;
			}
			if (request.HttpMethod != "PUT" || path.Contains(".."))
			{
				context.Response.StatusCode = 404;
				return;
			}
			XElement account = XDocument.Load(Path.Combine(configDir, "ServerConfig.xml")).Root.Element("HttpServer");
			string user = (string)account?.Attribute("UserName");
			if (!string.IsNullOrEmpty(user) && request.Headers["Authorization"] !=
				"Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + (string)account.Attribute("Password"))))
			{
				context.Response.StatusCode = 401;
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Ftp4Elo\"");
				return;
			}
			string file = Path.Combine(uploadDir, path.TrimStart('/'));
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (FileStream stream = File.Create(file))
			{
				request.InputStream.CopyTo(stream);
			}
		}

		/// <summary>
		/// ZIP of the directory's files
		/// </summary>
		public static byte[] Zip(string directory)
		{
			MemoryStream zip = new MemoryStream();
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
			{
				foreach (string file in Directory.GetFiles(directory))
				{
					using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
					{
						byte[] data = File.ReadAllBytes(file);
						entry.Write(data, 0, data.Length);
					}
				}
			}
			return zip.ToArray();
		}
	}
}
