// Stand-in for the video endpoint (a device), not an emulation of it: it listens on
// 127.0.0.1 at the provider's telnet port 24, asks for the password when started with one,
// sends a ready line, answers "callinfo all" with "system is not in a call", echoes every
// other line and prints each line it receives.
// Usage: mono Endpoint.exe [password]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Endpoint
{
	public class Program
	{
		public static void Main(string[] args)
		{
			string password = args.Length > 0 ? args[0] : null;
			TcpListener listener = new TcpListener(IPAddress.Loopback, 24);
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1:24");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client, password)).Start();
			}
		}

		private static void Serve(TcpClient client, string password)
		{
			using (client)
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()))
			{
				writer.NewLine = "\r\n";
				writer.AutoFlush = true;
				if (password != null)
				{
					writer.Write("Password: ");
					Console.WriteLine("password: " + reader.ReadLine());
				}
				writer.WriteLine("Endpoint stand-in ready, HTTP server up");
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					Console.WriteLine("received: " + line);
					writer.WriteLine(line == "callinfo all" ? "system is not in a call" : line);
				}
			}
		}
	}
}
