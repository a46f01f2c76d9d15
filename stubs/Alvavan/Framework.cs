// Stand-in for the application server's provider framework (the host that loads the provider).
// Only the members that the provider calls, written from its calls; not the host itself.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Alvavan.Core;
using Alvavan.Core.ConfigData;
using Alvavan.Interfaces;
using Alvavan.LoggingFramework;
using Alvavan.Messaging;

namespace Alvavan.LoggingFramework
{
	public class LogWriter
	{
		private TraceLevel level;
		private string prefix;

		public LogWriter(TraceLevel level, string prefix)
		{
			this.level = level;
			this.prefix = prefix;
		}

		public void Write(TraceLevel traceLevel, string format, params object[] args)
		{
			if (traceLevel > level)
				return;
			Console.WriteLine(prefix + (args.Length == 0 ? format : String.Format(format, args)));
		}
	}
}

namespace Alvavan.Interfaces
{
	/// <summary>The host's services to a provider; the host implements it.</summary>
	public interface IConfigUtility
	{
		/// <summary>An open connection to the named database with the platform account.</summary>
		IDbConnection DatabaseConnect(string databaseName);
	}

	public abstract class IConfig
	{
		public enum StandardFormat { Number, String }
	}
}

namespace Alvavan.Core.ConfigData
{
	public class ConfigEntry
	{
		public string Name;
		public object Value;

		public ConfigEntry(string name, string displayName, object defaultValue, string description,
			IConfig.StandardFormat format, bool required)
		{
			Name = name;
			Value = defaultValue;
		}
	}

	public class Extension
	{
		public string Name;

		public Extension(string name, string description)
		{
			Name = name;
		}
	}
}

namespace Alvavan.Messaging
{
	public class Field
	{
		public string Name;
		public object Value;

		public Field(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}

	public class ActionMessage
	{
		public string Name;
		public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public ActionMessage(string name)
		{
			Name = name;
		}

		public bool GetString(string name, bool required, string defaultValue, out string value)
		{
			if (Fields.TryGetValue(name, out value))
				return true;
			value = defaultValue;
			return !required;
		}
	}

	public abstract class ActionBase
	{
		public ActionMessage InnerMessage;
		public bool Success;
		public Field[] ResponseFields;

		protected ActionBase(ActionMessage message)
		{
			InnerMessage = message;
		}

		/// <summary>Hands the response to the host, which reads it once the handler returns.</summary>
		public void SendResponse(bool success, params Field[] fields)
		{
			Success = success;
			ResponseFields = fields;
		}
	}

	public class SyncAction : ActionBase
	{
		public SyncAction(ActionMessage message) : base(message)
		{
		}
	}

	public class EventMessage
	{
		public enum EventType { Triggering }

		public string Name;
		public List<Field> Fields = new List<Field>();

		public EventMessage(string name)
		{
			Name = name;
		}

		public void AddField(string name, object value)
		{
			Fields.Add(new Field(name, value));
		}
	}
}

namespace Alvavan.Core
{
	/// <summary>Carries the provider's events to the host; here the host's console.</summary>
	public class PalWriter
	{
		public void PostMessage(EventMessage message)
		{
			Console.WriteLine("Event " + message.Name);
			foreach (Field field in message.Fields)
				Console.WriteLine("  " + field.Name + " = " + field.Value);
		}
	}
}

namespace Alvavan.ProviderFramework
{
	public delegate void HandleMessageDelegate(ActionBase action);

	public abstract class ProviderBase
	{
		protected IConfigUtility configUtility;
		protected Dictionary<string, HandleMessageDelegate> messageCallbacks = new Dictionary<string, HandleMessageDelegate>();
		protected PalWriter palWriter = new PalWriter();
		private Type providerType;
		private LogWriter log;

		public ConfigEntry[] ConfigEntries;
		public Extension[] Extensions;
		public string Namespace;

		protected ProviderBase(Type providerType, string displayName, IConfigUtility configUtility)
		{
			this.providerType = providerType;
			this.configUtility = configUtility;
			log = new LogWriter(TraceLevel.Info, "[" + displayName + "] ");
		}

		protected abstract bool Initialize(out ConfigEntry[] configItems, out Extension[] extensions);
		protected abstract void RefreshConfiguration();
		protected abstract void HandleNoHandler(ActionMessage noHandlerAction, EventMessage originalEvent);

		protected virtual void OnStartup()
		{
			log.Write(TraceLevel.Info, "started");
		}

		protected virtual void OnShutdown()
		{
		}

		protected object GetConfigValue(string name)
		{
			foreach (ConfigEntry entry in ConfigEntries)
				if (entry.Name == name)
					return entry.Value;
			return null;
		}

		protected void RegisterNamespace()
		{
			Namespace = providerType.Namespace;
		}

		protected EventMessage CreateEventMessage(string name, EventMessage.EventType type, string responseId)
		{
			return new EventMessage(name);
		}

		public bool Startup()
		{
			if (!Initialize(out ConfigEntries, out Extensions))
				return false;
			RefreshConfiguration();
			OnStartup();
			return true;
		}

		public void HandleAction(ActionBase action)
		{
			HandleMessageDelegate callback;
			if (messageCallbacks.TryGetValue(action.InnerMessage.Name, out callback))
				callback(action);
			else
				HandleNoHandler(action.InnerMessage, null);
		}

		/// <summary>Runs the extension and gives back its action, which holds its response; null
		/// when no extension has that name.</summary>
		public SyncAction InvokeExtension(string name)
		{
			foreach (Extension extension in Extensions)
			{
				if (extension.Name == name)
				{
					SyncAction action = new SyncAction(new ActionMessage(name));
					HandleAction(action);
					return action;
				}
			}
			return null;
		}

		public void Shutdown()
		{
			OnShutdown();
		}
	}
}

namespace Alvavan.PackageGeneratorCore.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ProviderDeclAttribute : Attribute
	{
		public ProviderDeclAttribute(string displayName) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class PackageDeclAttribute : Attribute
	{
		public PackageDeclAttribute(string name, string description) { }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class EventAttribute : Attribute
	{
		public EventAttribute(string name, bool option, string type, string displayName, string description) { }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class EventParamAttribute : Attribute
	{
		public EventParamAttribute(string name, Type type, bool option, string description) { }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : Attribute
	{
		public ActionAttribute(string name, bool option, string displayName, string description, bool option2) { }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ActionParamAttribute : Attribute
	{
		public ActionParamAttribute(string name, Type type, bool option, bool option2, string description) { }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ResultDataAttribute : Attribute
	{
		public ResultDataAttribute(string name, Type type, string description) { }
	}
}
