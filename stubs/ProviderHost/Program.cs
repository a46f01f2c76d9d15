// Stand-in for the application server's part in running a provider, and no more: it starts the
// provider, hands it one action (or invokes one extension), prints the response and stops it.
// Usage: mono ProviderHost.exe NAME [field=value ...]
using System;
using System.Configuration;
using System.Data;
using Alvavan.Core.ConfigData;
using Alvavan.Interfaces;
using Alvavan.Messaging;
using Alvavan.Providers.DrataviaProvider;
using MySql.Data.MySqlClient;

namespace ProviderHost
{
	/// <summary>The host's database service: the platform account on the platform's server.</summary>
	public class ConfigUtility : IConfigUtility
	{
		private string server;
		private string user;
		private string password;

		public ConfigUtility(string server, string user, string password)
		{
			this.server = server;
			this.user = user;
			this.password = password;
		}

		public IDbConnection DatabaseConnect(string databaseName)
		{
			MySqlConnectionStringBuilder settings = new MySqlConnectionStringBuilder();
			settings.Server = server;
			settings.UserID = user;
			settings.Password = password;
			settings.Database = databaseName;
			MySqlConnection conn = new MySqlConnection(settings.ConnectionString);
			conn.Open();
			return conn;
		}
	}

	public class Program
	{
		/// <summary>Invokes the extension NAME, or hands the provider the action NAME with the
		/// field=value arguments; either way back comes the SyncAction, which holds its response.</summary>
		public static SyncAction Dispatch(DrataviaProvider provider, string[] args)
		{
			string name = provider.Namespace + "." + args[0];
			SyncAction extension = provider.InvokeExtension(name);
			if (extension != null)
				return extension;
			ActionMessage message = new ActionMessage(name);
			for (int i = 1; i < args.Length; i++)
			{
				string[] pair = args[i].Split(new char[] { '=' }, 2);
				message.Fields[pair[0]] = pair.Length > 1 ? pair[1] : "";
			}
			SyncAction action = new SyncAction(message);
			provider.HandleAction(action);
			return action;
		}

		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: ProviderHost.exe NAME [field=value ...]");
				return 2;
			}
			ConfigUtility configUtility = new ConfigUtility(ConfigurationManager.AppSettings["DatabaseServer"],
				ConfigurationManager.AppSettings["DatabaseUser"], ConfigurationManager.AppSettings["DatabasePassword"]);
			DrataviaProvider provider = new DrataviaProvider(configUtility);
			provider.Startup();
			foreach (ConfigEntry entry in provider.ConfigEntries)
				Console.WriteLine("Config " + entry.Name + " = " + entry.Value);

			int rc = 0;
			try
			{
				SyncAction action = Dispatch(provider, args);
				if (action.ResponseFields == null)
					Console.WriteLine("No response");
				else
				{
					Console.WriteLine("Response success = " + action.Success);
					foreach (Field field in action.ResponseFields)
						Console.WriteLine("  " + field.Name + " = " + field.Value);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Handler failed: " + e);
				rc = 1;
			}
			provider.Shutdown();
			return rc;
		}
	}
}
