// Stand-in for the application server's utility library: a worker pool, a SELECT builder,
// a DataTable reader and a line-based telnet client. Only the members the provider calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Alvavan.LoggingFramework;
using MySql.Data.MySqlClient;

namespace Alvavan.Utilities
{
	public class ThreadPool
	{
		private int initial;
		private string name;
		private BlockingCollection<KeyValuePair<Delegate, object[]>> queue = new BlockingCollection<KeyValuePair<Delegate, object[]>>();
		private List<Thread> workers = new List<Thread>();
		private LogWriter log = new LogWriter(TraceLevel.Error, "");

		public ThreadPool(int initial, int max, string name)
		{
			this.initial = initial;
			this.name = name;
		}

		public void Start()
		{
			for (int i = 0; i < initial; i++)
			{
				Thread worker = new Thread(Work);
				worker.Name = name;
				worker.Start();
				workers.Add(worker);
			}
		}

		/// <summary>Lets the queued work finish, then ends the workers.</summary>
		public void Stop()
		{
			queue.CompleteAdding();
			foreach (Thread worker in workers)
				worker.Join();
		}

		public void PostRequest(Delegate callback, object[] args)
		{
			queue.Add(new KeyValuePair<Delegate, object[]>(callback, args));
		}

		private void Work()
		{
			foreach (KeyValuePair<Delegate, object[]> request in queue.GetConsumingEnumerable())
			{
				try
				{
					request.Key.DynamicInvoke(request.Value);
				}
				catch (Exception e)
				{
					log.Write(TraceLevel.Error, "[" + name + "] request failed: " + (e.InnerException ?? e).ToString());
				}
			}
		}
	}

	public class SqlBuilder
	{
		public enum Method { SELECT }

		private string table;
		public Dictionary<string, object> where = new Dictionary<string, object>();

		public SqlBuilder(Method method, string table)
		{
			this.table = table;
		}

		public override string ToString()
		{
			StringBuilder sql = new StringBuilder("SELECT * FROM " + table);
			string joiner = " WHERE ";
			foreach (KeyValuePair<string, object> condition in where)
			{
				sql.Append(joiner + condition.Key + " = '" + MySqlHelper.EscapeString(condition.Value.ToString()) + "'");
				joiner = " AND ";
			}
			return sql.ToString();
		}
	}

	public class Database
	{
		public static DataTable GetDataTable(IDataReader reader)
		{
			DataTable table = new DataTable();
			table.Load(reader);
			return table;
		}
	}

	/// <summary>A plain line-based telnet client: text in, text out.</summary>
	public class Telnet
	{
		private string host;
		private int port;
		private int timeoutSeconds;
		private TcpClient client;
		private NetworkStream stream;
		private StringBuilder received = new StringBuilder();
		private int readTo;
		private string lastLine = "";

		public void TelnetBase(string host, int port, int timeoutSeconds)
		{
			this.host = host;
			this.port = port;
			this.timeoutSeconds = timeoutSeconds;
		}

		public void Connect()
		{
			client = new TcpClient(host, port);
			stream = client.GetStream();
		}

		public void Disconnect()
		{
			client.Close();
		}

		public void SendMessage(string message)
		{
			byte[] line = Encoding.ASCII.GetBytes(message + "\r\n");
			stream.Write(line, 0, line.Length);
		}

		public int WaitFor(string text)
		{
			return WaitFor(new string[] { text }) == 0 ? 0 : -1;
		}

		public int WaitFor(string texts, string separator)
		{
			return WaitFor(texts.Split(new string[] { separator }, StringSplitOptions.None));
		}

		/// <summary>Index of the text that arrives first after the last wait, -1 on timeout.</summary>
		private int WaitFor(string[] texts)
		{
			DateTime deadline = DateTime.Now.AddSeconds(timeoutSeconds);
			byte[] buffer = new byte[4096];
			while (true)
			{
				string unread = received.ToString(readTo, received.Length - readTo);
				int found = -1, at = unread.Length;
				for (int i = 0; i < texts.Length; i++)
				{
					int pos = unread.IndexOf(texts[i], StringComparison.Ordinal);
					if (pos != -1 && pos < at)
					{
						found = i;
						at = pos;
					}
				}
				int remaining = (int)(deadline - DateTime.Now).TotalMilliseconds;
				if (found != -1 || remaining <= 0)
				{
					int end = found == -1 ? -1 : unread.IndexOf('\n', at);
					end = end == -1 ? unread.Length : end + 1;
					lastLine = unread.Substring(0, end);
					readTo += end;
					return found;
				}
				if (client.Client.Poll(Math.Min(remaining, 100) * 1000, SelectMode.SelectRead))
				{
					int count = stream.Read(buffer, 0, buffer.Length);
					if (count == 0)
						deadline = DateTime.Now;
					received.Append(Encoding.ASCII.GetString(buffer, 0, count));
				}
			}
		}

		public string SessionLog
		{
			get { return received.ToString(); }
		}

		public string GetLastLine
		{
			get { return lastLine; }
		}
	}
}
