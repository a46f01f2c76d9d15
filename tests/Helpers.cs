using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alvavan.Messaging;
using Alvavan.Providers.DrataviaProvider;
using MySql.Data.MySqlClient;
using ProviderHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Runs the provider the way ProviderHost does, with the console captured.</summary>
	public class Host
	{
		/// <summary>
		/// One static connection setting shared by every Host and by Sql.
		/// </summary>
		public static ConfigUtility Platform = new ConfigUtility("127.0.0.1", "platform", "platform");
		/// <summary>
		/// Each Host gets its own provider; field initializers run before the constructor, so
		/// Startup below acts on this instance.
		/// </summary>
		public DrataviaProvider Provider = new DrataviaProvider(Platform);
		public string Log;
		public string Response;
		private StringWriter output = new StringWriter();
		private TextWriter console = Console.Out;

		public Host()
		{
			// Redirected before Startup so start-up output is captured; Synchronized because the
			// provider may write from other threads.
			Console.SetOut(TextWriter.Synchronized(output));
			Provider.Startup();
		}

		public void Stop()
		{
			// Shutdown runs before the console is restored, so its output lands in Log too. Log
			// stays null until Stop.
			Provider.Shutdown();
			Console.SetOut(console);
			Log = output.ToString();
		}

		/// <summary>ProviderHost's run: NAME, then field=value arguments.</summary>
		public static Host Run(params string[] args)
		{
			Host host = new Host();
			// Response takes the first response field's value and stays null when the action has
			// none.
			SyncAction action = Program.Dispatch(host.Provider, args);
			if (action.ResponseFields != null)
				host.Response = (string)action.ResponseFields[0].Value;
			host.Stop();
			return host;
		}

		/// <summary>A new dratavia database made by the provider's own InitDevAsscDB.</summary>
		public static Host ResetDatabase()
		{
			// Dropping the user as well lets InitDevAsscDB create both again without error; this
			// runs against the mce database.
			Sql("mce", "DROP DATABASE IF EXISTS dratavia; DROP USER IF EXISTS dratavia");
			return Run("InitDevAsscDB");
		}

		public static object Sql(string database, string sql, params object[] values)
		{
			using (IDbConnection conn = Platform.DatabaseConnect(database))
			using (MySqlCommand cmd = new MySqlCommand(sql, (MySqlConnection)conn))
			{
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, values[i]);
				return cmd.ExecuteScalar();
			}
		}

		public static void AddAssociation(string protocol, string camControl, string phoneIP, string pwRequired, string password)
		{
			Sql("dratavia", "INSERT INTO device_association (endpoint_type, endpoint_ip_address, endpoint_extension, " +
				"endpoint_protocol, endpoint_cameras, allow_camera_control, associated_phone_ip_address, " +
				"associated_phone_extension, requires_password, password) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
				"HDX", "127.0.0.1", "2001", protocol, "1", camControl, phoneIP, "3001", pwRequired, password);
		}
	}

	/// <summary>The video endpoint stand-in, run as README starts it; Lines is what it printed.</summary>
	public class VideoEndpoint : IDisposable
	{
		private Process process;
		public List<string> Lines = new List<string>();

		public VideoEndpoint(string password = "")
		{
			// Endpoint.exe must sit beside the test assembly. It is run under mono, with the
			// password as its one argument.
			string exe = Path.Combine(Path.GetDirectoryName(typeof(VideoEndpoint).Assembly.Location), "Endpoint.exe");
			process = new Process();
			process.StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + password);
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			// Lines arrive on another thread, hence the lock; null Data marks the end of the
			// stream.
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
			process.Start();
			process.BeginOutputReadLine();
			// Waits at most 100 × 100 ms = 10 s for the first line.
			for (int i = 0; i < 100 && Lines.Count == 0; i++)
				Thread.Sleep(100);
		}

		/// <summary>What it printed after its listening line, once that many lines or 5 s have passed.</summary>
		public List<string> Received(int count = 0)
		{
			// Received(2) waits up to 50 × 100 ms = 5 s for three lines, then drops the first.
			// With the default 0 it returns at once with whatever has arrived.
			for (int i = 0; i < 50 && Lines.Count < count + 1; i++)
				Thread.Sleep(100);
			lock (Lines)
				return Lines.Skip(1).ToList();
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
		}
	}

	/// <summary>Runs a test body on its own UI thread and answers the form's message boxes.</summary>
	public class Ui
	{
		public List<string> Messages = new List<string>();
		public string Answer = "Yes";

		public static void Run(Action<Ui> body)
		{
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				Ui ui = new Ui();
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 50;
				timer.Tick += (sender, e) => ui.AnswerOpenBoxes();
				timer.Start();
				try { body(ui); }
				catch (Exception e) { failure = e; }
				timer.Stop();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (failure != null)
				throw new Exception("UI test failed", failure);
		}

		private void AnswerOpenBoxes()
		{
			// Relies on each message box being a form of type MessageBoxForm with private fields
			// msgbox_text and buttons. ToArray copies the list first, because clicking closes the
			// box and changes OpenForms.
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
			{
				Messages.Add((string)Private.Field(box, "msgbox_text"));
				// Null button slots are skipped. The click goes to the button whose text, without
				// '&', equals Answer, or else to the first button.
				Button[] buttons = ((Button[])Private.Field(box, "buttons")).Where(b => b != null).ToArray();
				(buttons.FirstOrDefault(b => b.Text.Replace("&", "") == Answer) ?? buttons[0]).PerformClick();
			}
		}

	}

	public static class Private
	{
		public static object Field(object target, string name)
		{
			// Searches only instance fields declared on or public to the runtime type; a missing
			// name gives null, and GetValue then throws NullReferenceException.
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			// Only non-public instance methods are found. An overloaded name throws
			// AmbiguousMatchException, and the method's own exception comes back wrapped in
			// TargetInvocationException.
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}
	}
}
