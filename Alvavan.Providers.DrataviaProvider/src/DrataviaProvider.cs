/*
 * Exposes video-endpoint call control (dial, answer, hang up, camera, volume, hold, transfer and
 * raw commands) as provider actions, and carries each one out over a Telnet session to the
 * endpoint. Each action handler reads its fields into a string array, checks the license, queues
 * CommandExecute on the thread pool and replies "Command Submitted" at once, so the reply reports
 * queuing rather than the endpoint's result. CommandExecute looks up the endpoint paired with the
 * calling phone's IP in the device_association table. It then logs in, reads the call state,
 * builds a command and its expected reply, and waits for that reply. The pool must be started in
 * OnStartup before queued work runs, and OnStartup also creates the validator that every licensed
 * handler calls.
 */
using System;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;

using Alvavan.Core;
using Alvavan.Core.ConfigData;
using Alvavan.Interfaces;
using Alvavan.LoggingFramework;
using Alvavan.Messaging;
using Alvavan.ProviderFramework;
using Alvavan.PackageGeneratorCore.Attributes;
using Alvavan.Utilities;

namespace Alvavan.Providers.DrataviaProvider
{
	[ProviderDecl("Shell Provider")]
	[PackageDecl("Alvavan.Providers.DrataviaProvider","Provides service to Dratavia endpoints")]
	public class DrataviaProvider : ProviderBase
	{
		protected const string ProviderNamespace = "Alvavan.Providers.DrataviaProvider";
		/// <summary>
		/// Verbose logger shared by every handler and by pool threads; every line it writes carries
		/// the bracketed prefix.
		/// </summary>
		private LogWriter log = new LogWriter (TraceLevel.Verbose, "[DRATAVIA] ");		

		/// <summary>
		/// Loaded from the WANDelay config entry in RefreshConfiguration and OnStartup, and slept
		/// after connecting and after each command is sent; Int32.Parse throws if the configured
		/// value is not a whole number.
		/// </summary>
		private int wanDelay;  // period of time (milliseconds) to wait between API commmand and video endpoint being ready
		/// <summary>
		/// Worker pool that runs CommandExecute off the message thread; it is created in the
		/// constructor, started in OnStartup and stopped in OnShutdown.
		/// </summary>
		protected Alvavan.Utilities.ThreadPool pool;
		/// <summary>
		/// Delegate bound to CommandExecute and posted with each request; the object array posted
		/// alongside it must hold the action, function name and data array in that order.
		/// </summary>
		protected CommandDelegate execCommand;
		/// <summary>
		/// Assigned only in OnStartup, so licensingPassed relies on startup having run before any
		/// licensed action arrives.
		/// </summary>
		public Validator validator;

		// config parameters
		private string nearCamera = "near"; // Dratavia's API only support 'near' camera 
		/// <summary>
		/// TCP port used for every endpoint Telnet session.
		/// </summary>
		private int telnetPort = 24;
		/// <summary>
		/// Telnet timeout used only for DIAL, which waits longer than other commands; the unit is
		/// whatever Telnet.TelnetBase expects.
		/// </summary>
		private int dialingTimeoutValue = 15;
		/// <summary>
		/// Telnet timeout used for every command except DIAL.
		/// </summary>
		private int timeoutValue = 4;
		/// <summary>
		/// Initial and maximum worker counts passed to the pool constructor.
		/// </summary>
		private int initialThreadCount = 5;
		private int maxThreadCount = 50; 
		
		// The delimiter used here is space
		private static char[] spaceDelimiter = new char[] {' '};
		/// <summary>
		/// Splits the text between "callinfo begin" and "callinfo end" into fields in
		/// checkCallState.
		/// </summary>
		private static char[] colonDelimiter = new char[] {':'};

		/// <summary>
		/// Builds the pool from the thread-count fields, which are already initialised because
		/// field initialisers run before the constructor body.
		/// </summary>
		public DrataviaProvider(IConfigUtility configUtility) : 
			base(typeof(DrataviaProvider), "Dratavia CUAE Video Endpoint API", configUtility)
		{
			// The queue name only labels the pool; the pool does not run until OnStartup calls
			// Start.
			pool = new Alvavan.Utilities.ThreadPool(initialThreadCount, maxThreadCount, "DrataviaProviderQueue");
			execCommand = new CommandDelegate (this.CommandExecute);
		}

		#region ProviderBase overrides
		/// <summary>
		/// Maps each action message name to its handler and declares the WANDelay setting and the
		/// database-setup extension; the base class reads these out parameters.
		/// </summary>
		protected override bool Initialize(out ConfigEntry[] configItems, out Extension[] extensions)
		{
			// Both out parameters are set to null first so they hold a value even before the
			// arrays below are built.
			configItems = null;			
			extensions = null;

			// verify message handlers
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.DialVideoNumber", 
				new HandleMessageDelegate(this.DialActionHandler));
			// Each message name here must match the name in the handler's Action attribute, or the
			// message is not routed to that handler.
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.AnswerVideoCall", 
				new HandleMessageDelegate(this.AnswerActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.HangupVideoCall", 
				new HandleMessageDelegate(this.HangupActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.MoveVideoCamera", 
				new HandleMessageDelegate(this.CameraActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.VideoVolumeAdjust", 
				new HandleMessageDelegate(this.VolumeActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.VideoCallHold", 
				new HandleMessageDelegate(this.HoldActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.VideoCallTransfer", 
				new HandleMessageDelegate(this.TransferActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.GenericAction", 
				new HandleMessageDelegate(this.GenericActionHandler));
			messageCallbacks.Add("Alvavan.Providers.DrataviaProvider.InitDevAsscDB", 
				new HandleMessageDelegate(this.InitDevAsscDBActionHandler));

			// config data	
			configItems = new ConfigEntry[]
			{
				new ConfigEntry("WANDelay", "Wide Area Network Delay", "100", 
				"This value sets the maximum expected network delay (in milliseconds) between the Dratavia endpoint and the CUAE platform", 
				IConfig.StandardFormat.Number, true)
			};

			// InitDevAsscDB is offered as an extension as well as a callback, so an administrator
			// can run the database setup on demand.
			extensions = new Extension[]
			{
				new Extension("Alvavan.Providers.DrataviaProvider.InitDevAsscDB", 
				"Initialize the Dratavia Device Association Database")
			};

			// Always reports success; registration here cannot fail in a way the code checks.
			return true;
		}

		/// <summary>
		/// Re-reads WANDelay whenever the configuration changes, so later commands use the new
		/// delay.
		/// </summary>
		protected override void RefreshConfiguration()
		{
			wanDelay = Int32.Parse(GetConfigValue("WANDelay") as string);
		}

		/// <summary>
		/// Does nothing, so messages with no registered handler are dropped without a log entry.
		/// </summary>
		protected override void HandleNoHandler(ActionMessage noHandlerAction, 
			EventMessage originalEvent)
		{

		}

		/// <summary>
		/// The namespace is registered before the pool and base startup run, because the component
		/// cannot start until its namespace exists.
		/// </summary>
		protected override void OnStartup()
		{
			//Namespace must be registered before the component can be started.
			RegisterNamespace();
			// Starts the workers before base.OnStartup, so actions delivered once startup finishes
			// can be queued and run.
			pool.Start();
			base.OnStartup();

			//Added for license key validation
			validator = new Validator();
			// Reads the delay here as well as in RefreshConfiguration, so a value exists even if
			// no refresh happens after startup.
			wanDelay = Int32.Parse(GetConfigValue("WANDelay") as string);

		}

		/// <summary>
		/// Only the pool is stopped; commands already running keep their own Telnet sessions until
		/// they finish.
		/// </summary>
		protected override void OnShutdown()
		{
			pool.Stop();
		}

		#endregion

		#region Event definition

		/// <summary>
		///Sends a basic status line update to the phone
		/// </summary>
		/// <param name="statusLine">Text that updates status line of the phone</param>
		[EventParam("statusLine", typeof(string), true, "Text that updates status line of the phone")]
		[Event("Alvavan.Providers.DrataviaProvider.SendStatusLine", true, null, "Send a status line update to phone", "Send a status line to the phone")]
		protected void SendStatusLine(string statusLine) 
		{
			log.Write(TraceLevel.Info, "In the SendStatusLine Event: " + statusLine);
			// A fresh GUID per event serves as its response id, so two status updates never share
			// one.
			string responseId = Guid.NewGuid().ToString();

			EventMessage newEvent = CreateEventMessage
				("Alvavan.Providers.DrataviaProvider.SendStatusLine", 
				EventMessage.EventType.Triggering, responseId);
			newEvent.AddField("statusLine", statusLine);
			palWriter.PostMessage(newEvent);

		}

		/// <summary>
		///Ask the user if they want to answer an incoming video call
		/// </summary>
		/// <param name="sendRequest">Sends a request to the far end phone asking the user if they want to answer an incoming video call</param>
		[Event("Alvavan.Providers.DrataviaProvider.AnswerVideoCall", true, null, "AnswerVideoCall", "Send far end phone a request to answer a video call")]
		[EventParam("sendRequest", typeof(string), true, "Sends a request to the far end phone asking the user if they want to answer an incoming video call")]
		protected void AnswerVideoCall(string sendRequest) 
		{
			// Posts a triggering event in the same way as SendStatusLine, carrying the request
			// text in the sendRequest field.
			string responseId = Guid.NewGuid().ToString();

			EventMessage newEvent = CreateEventMessage
				("Alvavan.Providers.DrataviaProvider.AnswerVideoCall", 
				EventMessage.EventType.Triggering, responseId);
			newEvent.AddField("sendRequest", sendRequest);
			palWriter.PostMessage(newEvent);

		}
		#endregion

		#region Action definition

		/// <summary>
		/// Dial a video number
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="OriginatingIPAddress">IP Address of IP Phone originating the request</param>
		/// <param name="NumberToDial">Video extension to dial</param>
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		[Action("Alvavan.Providers.DrataviaProvider.DialVideoNumber", false, "DialVideoNumber", "Causes a Dratavia video endpoint to make a call", false)]
		[ActionParam("OriginatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		[ActionParam("NumberToDial", typeof(string), false, false, "Video extension to dial")]
		protected void DialActionHandler(ActionBase action)
		{
			// The function name selects the case in CommandExecute's switch, so it must match one
			// of those case labels exactly.
			string _commandFunction = "DIAL";
			// Slot 0 always holds the phone IP and slot 1 the number; the array is sized 8
			// although dial uses only two slots.
			string[] _commandData = new string[8];
			action.InnerMessage.GetString("OriginatingIPAddress", true, String.Empty, out _commandData[0]);
			// NumberToDial is read as optional, so the null check below handles a request sent
			// without it.
			action.InnerMessage.GetString("NumberToDial", false, String.Empty, out _commandData[1]);

			// The license is checked on every call against the product_key table, so each dial
			// costs a database round trip before any endpoint work.
			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[Dial Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// Guards the length and content checks below, which would throw on a null number.
			if (_commandData[1] == null)
			{
				log.Write(TraceLevel.Error, "[Dial Action] No dialing number is entered!");
				Field ret = new Field("ReturnValue", "Enter a Number");
				action.SendResponse(false, ret);
				return;
			}
			
			// Rejects "0", anything shorter than four characters, and anything containing control
			// characters that could split the Telnet command line; for example "123" fails and
			// "1234" passes.
			if (_commandData[1] == "0" || _commandData[1].Length < 4 || containsControlChars(_commandData[1]))
			{
				log.Write(TraceLevel.Error, "[Dial Action] Iinvalid number");
				Field ret = new Field("ReturnValue", "Invalid Number");
				action.SendResponse(false, ret);
				return;
			}

			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} extension {1} from IP Phone {2}", 
				_commandFunction, _commandData[1], _commandData[0]);

			// execute the command
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData});		

			// The request is only queued at this point; the endpoint has not been contacted yet.
			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} extension {1} from IP Phone {2}", 
				_commandFunction, _commandData[1], _commandData[0]);

			// Success here means the command was queued; a later failure in CommandExecute is
			// logged but does not change this reply.
			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);
		}

		/// <summary>
		/// Answer incoming video call
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="OriginatingIPAddress">IP Address of IP Phone originating the request</param>
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		[Action("Alvavan.Providers.DrataviaProvider.AnswerVideoCall", false, "AnswerVideoCall", "Causes a Dratavia video endpoint to anwser a call", false)]
		[ActionParam("OriginatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		protected void AnswerActionHandler(ActionBase action)
		{
			// ANSWER carries only the phone IP; CommandExecute sends a fixed answer command.
			string _commandFunction = "ANSWER";
			string[] _commandData = new string[8];
			action.InnerMessage.GetString("OriginatingIPAddress", true, String.Empty, out _commandData[0]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			// A failed license check replies with false and "Invalid License" and queues nothing.
			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[Answer Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData});		

			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			// As with dial, the reply reports queuing, not whether the endpoint answered.
			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);
		}

		/// <summary>
		/// Hang up a video call
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="OriginatingIPAddress">IP Address of IP Phone originating the request</param>
		[ActionParam("OriginatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		[Action("Alvavan.Providers.DrataviaProvider.HangupVideoCall", false, "HangupVideoCall", "Causes a Dratavia video endpoint to end a call", false)]
		protected void HangupActionHandler(ActionBase action)
		{
			// On an HDX endpoint CommandExecute uses the call ID it reads from the endpoint;
			// otherwise it presses the hangup button, so no ID is passed here.
			string _commandFunction = "HANGUP";
			string[] _commandData = new string[8];
			action.InnerMessage.GetString("OriginatingIPAddress", true, String.Empty, out _commandData[0]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[HANGUP Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData} );		

			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);
		}

		/// <summary>
		/// Move near or far side camera
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="originatingIPAddress">IP Address of IP Phone originating the request</param>
		/// <param name="DirectionToMove">Valid directions: north, south, east, west, center, northwest, northeast, southwest, southeast, zoomin, zoomout, center</param>
		/// <param name="cameraSide">Camera to move: near, far (not yet implemented)</param>
		/// <param name="cameraNumber">Camera number to move (not yet implemented)</param>
		[ActionParam("CameraSide", typeof(string), true, false, "Camera to move: near, far (not yet implemented)")]
		[ActionParam("CameraNumber", typeof(string), true, false, "Camera number to move (not yet implemented)")]
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		[ActionParam("OriginatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		[ActionParam("DirectionToMove", typeof(string), true, false, "Valid directions: north, south, east, west, center, northwest, northeast, southwest, southeast, zoomin, zoomout, center")]
		[Action("Alvavan.Providers.DrataviaProvider.MoveVideoCamera", false, "VideoMove", "Causes near or far camera to move", false)]
		protected void CameraActionHandler(ActionBase action)
		{
			// Slots hold IP, direction, camera side and camera number, but CommandExecute reads
			// only the direction and always moves the near camera.
			string _commandFunction = "CAMERACONTROL";
			string[] _commandData = new string[8];
			// All four fields are read as required, with an empty string as the default.
			action.InnerMessage.GetString("OriginatingIPAddress", true, String.Empty, out _commandData[0]);
			action.InnerMessage.GetString("DirectionToMove", true, String.Empty, out _commandData[1]);
			action.InnerMessage.GetString("CameraSide", true, String.Empty, out _commandData[2]);
			action.InnerMessage.GetString("CameraNumber", true, String.Empty, out _commandData[3]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}",
				_commandFunction, _commandData[0]);

			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[CAMERACONTROL Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData} );		

			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);		
		}

		/// <summary>
		/// Adjust volume
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="volumeCommand">Valid directives: up, down, mute, unmute</param>
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		[ActionParam("VolumeCommand", typeof(string), true, false, "Valid directives: up, down, mute, unmute")]
		[Action("Alvavan.Providers.DrataviaProvider.VideoVolumeAdjust", false, "VideoVolumeAdjust", "Causes video volume to go up, down, mute or unmute ", false)]
		[ActionParam("originatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		protected void VolumeActionHandler(ActionBase action)
		{
			// Slot 1 holds the volume directive; CommandExecute accepts only mute, unmute, up and
			// down, case-insensitively.
			string _commandFunction = "VOLUME";
			string[] _commandData = new string[8];

			// The field is read as "OriginatingIPAddress" here, while the ActionParam attribute
			// declares "originatingIPAddress".
			action.InnerMessage.GetString("OriginatingIPAddress", true, String.Empty, out _commandData[0]);
            action.InnerMessage.GetString("VolumeCommand", true, String.Empty, out _commandData[1]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}",
				_commandFunction,  _commandData[0]);

			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[VOLUME Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData} );		

			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);		
		}


		/// <summary>
		/// Put a call on hold
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="holdCommand">Valid directives: hold and resume</param>
		[Action("Alvavan.Providers.DrataviaProvider.VideoCallHold", false, "VideoCallHold", "Causes call to be put on/off hold", false)]
		[ActionParam("originatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		[ActionParam("HoldCommand", typeof(string), true, false, "Valid directives: hold and resume")]
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		protected void HoldActionHandler(ActionBase action)
		{
			// Slot 1 holds "hold" or "resume"; CommandExecute allows either only for skinny
			// endpoints that are in a call.
			string _commandFunction = "HOLD";
			string[] _commandData = new string[8];

            // Hold and transfer read the lower-case "originatingIPAddress" field name.
            action.InnerMessage.GetString("originatingIPAddress", true, String.Empty, out _commandData[0]);
            action.InnerMessage.GetString("HoldCommand", true, String.Empty, out _commandData[1]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[HOLD/Unhold Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData} );		

			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);				
		}

		/// <summary>
		/// Transfer a call
		/// </summary>
		/// <param name="ReturnValue">Success Indicator</param>
		/// <param name="XferNumber">Extension to transfer call to</param>
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		[Action("Alvavan.Providers.DrataviaProvider.VideoCallTransfer", false, "VideoCallTransfer", "Causes call to be put transferred (Skinny only)", false)]
		[ActionParam("XferNumber", typeof(string), true, false, "Extension to which the call should be transferred")]
		[ActionParam("originatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		protected void TransferActionHandler(ActionBase action)
		{
			// Slot 1 holds the target extension; CommandExecute runs a two-step transfer for
			// skinny endpoints only.
			string _commandFunction = "TRANSFER";
			string[] _commandData = new string[8];

			action.InnerMessage.GetString("originatingIPAddress", true, String.Empty, out _commandData[0]);
			action.InnerMessage.GetString("XferNumber", true, String.Empty, out _commandData[1]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			if (!licensingPassed())
			{
				log.Write(TraceLevel.Error, "[Dial Action] Key Code Validation Failed!!!");
				Field ret = new Field("ReturnValue", "Invalid License");
				action.SendResponse(false, ret);
				return;
			}

			// Control characters are refused because the number is placed straight into a Telnet
			// command line.
			if (containsControlChars(_commandData[1]))
			{
				log.Write(TraceLevel.Error, "[TRANSFER Action] Invalid number");
				Field ret = new Field("ReturnValue", "Invalid Number");
				action.SendResponse(false, ret);
				return;
			}

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData} );		

			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);		
		}

		/// <summary>
		/// send direct command to video phone for non-standard operations
		/// </summary>
		/// <param name="GenericCommand">Generic command being sent from script</param>
		/// <param name="GenericExpectedReturn">Expected return data from generic command, or NULL, if multiple return messages are possible, separate them with exclamation points</param>
		/// <param name="ReturnValue">Success Indicator</param>
		[ActionParam("OriginatingIPAddress", typeof(string), true, false, "IP Address of IP Phone originating the request")]
		[ActionParam("GenericExpectedReturn", typeof(string), true, false, "Expected return data from generic command, or NULL, if multiple return messages are possible, separate them with exclamation points")]
		[Action("Alvavan.Providers.DrataviaProvider.GenericAction", false, "GenericAction", "Causes a Dratavia video endpoint to execute a command directly from the script", false)]
		[ActionParam("GenericCommand", typeof(string), true, false, "Generic command being sent from script")]
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		protected void GenericActionHandler(ActionBase action)
		{
			// Slot 1 holds the raw command and slot 2 the expected reply, with "!" separating
			// alternatives.
			string _commandFunction = "GENERIC";
			string[] _commandData = new string[8];
			// This handler queues the command without calling licensingPassed, unlike the others.
			action.InnerMessage.GetString("originatingIPAddress", true, String.Empty, out _commandData[0]);
			action.InnerMessage.GetString("GenericCommand", true, String.Empty, out _commandData[1]);
			action.InnerMessage.GetString("GenericExpectedReturn", true, String.Empty, out _commandData[2]);
			log.Write(TraceLevel.Verbose, "[API ENTRY] Received command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			// execute the command 
			pool.PostRequest(execCommand, new object[] { action, _commandFunction, _commandData} );		

			log.Write(TraceLevel.Verbose, "[API EXIT] Processing command {0} from IP Phone {1}", 
				_commandFunction, _commandData[0]);

			Field returnCode = new Field("ReturnValue", "Command Submitted");
			action.SendResponse(true, returnCode);		
		}
		#endregion	

		#region Action handlers

		/// <summary>
		/// The command perform video endpoint operation through Telnet 
		/// API. In CUAE 1.1, only Dratavia HDX endpoint supports this API
		/// </summary>
		/// <param name="action">Action being executed</param>
		/// <param name="inputFunction">Action to execute</param>
		/// <param name="inputData">Action specific data</param>
		public bool CommandExecute(SyncAction action, string inputFunction, string[] inputData)
		{			
			// commandToSend stays null if no case sets it, and the check after the switch then
			// ends the command as a failure.
			string commandToSend = null;
			string expectedReturnData = null;
			// Starts as {"0","0"} but is replaced by checkCallState's result before it is read.
			string[] _connectionID = new string[2] { "0", "0"};
			bool multipleReturn = false;
			string api_result = null;

			log.Write(TraceLevel.Verbose, "[CLIENT API] Retrive information for this IP Phone " 
				+ inputData[0]);
			
			// retrive associated data from mySQL DB
			DevAssociation association = getAssociatedData(inputData[0]);
			
			// A missing, duplicated or unreadable association row ends the command before any
			// Telnet connection is made.
			if (association == null)
			{

				log.Write(TraceLevel.Error, "[CLIENT API] Retrive data from DB failed");
				return false;
			}

			// Each command opens its own session and disconnects on every exit path below, so no
			// connection is shared between pool threads.
			Telnet client = new Telnet();

		  // DIAL gets the longer dialing timeout because waiting for call setup takes longer than
		  // the other commands.
		  if (inputFunction == "DIAL") 
			{
				client.TelnetBase(association.endpointIP, telnetPort, dialingTimeoutValue);
			}
			else 
			{
				client.TelnetBase(association.endpointIP, telnetPort, timeoutValue);
			}
 
			client.Connect();
			// Gives the endpoint time to send its banner or prompt before any reading starts.
			Thread.Sleep(wanDelay);
			
			// send password
			if (association.pwRequired.ToLower() == "yes")
			{					
				try
				{
					// The extra second before waiting for the prompt is added on top of wanDelay.
					Thread.Sleep(1000);
					client.WaitFor("Password:");
				
					// The session log is also checked because WaitFor returning does not by itself
					// prove the prompt arrived.
					if (client.SessionLog.IndexOf("Password:", 0) == -1)
					{
						log.Write(TraceLevel.Error, "[CLIENT API] Password is expected but not found for endpoint: " 
							+ association.endpointIP);
						client.Disconnect();
						return false;
					}

					// The password is sent as stored in the association row.
					client.SendMessage(association.password);
				}
				catch (Exception e)
				{
					log.Write(TraceLevel.Error, "[CLIENT API] Sending password failed." + e.ToString());
					client.Disconnect();
					return false;
				}
			}

			log.Write(TraceLevel.Info, "[CLIENT API] Verifying connectivity for endpoint: " 
				+ association.endpointIP);

			// verify the device is ready to receive commands
			try
			{
				// Reaching "HTTP" in the output is treated as the sign that the endpoint is ready
				// for commands; an exception here ends the command.
				client.WaitFor("HTTP");
			}
			catch (Exception E2) 
			{
				log.Write(TraceLevel.Error, "[CLIENT API] WaitFor HTTP Failed." + E2.ToString());
				client.Disconnect();
				return false;
			}

			// GET CURRENT CALL STATE
			try
			{
				// Element 0 is the connection ID or "Not in a call", and element 1 is the hold
				// field used by HOLD.
				_connectionID = checkCallState(client);
			}
			catch (Exception E3)
			{
				log.Write(TraceLevel.Error, "[CLIENT API] Checking call state failed." + E3.ToString());
				client.Disconnect();
				return false;
			}
			log.Write(TraceLevel.Verbose, "[CLIENT API] Current Call State: " + _connectionID[0] + ", " + _connectionID[1]);
			// Only DIAL is refused while a call is active; every other command needs or tolerates
			// an existing call.
			if (_connectionID[0] != "Not in a call" && inputFunction.ToUpper() == "DIAL")
			{
				log.Write(TraceLevel.Error, "[CLIENT API] Endpoint " + association.endpointIP
					+ " already in a call, terminating command");
				client.Disconnect();
				return false;
			}
			
			// See what command we're processing and setup our output parameters accordingly
			switch (inputFunction)
			{
				// The dial string and expected reply depend on the protocol stored for the
				// endpoint; a protocol other than h323, skinny or sip leaves commandToSend null.
				case "DIAL":
					log.Write(TraceLevel.Verbose, "[DIAL API] Construct {0} dialing command for endpoint {1}", association.protocol, association.endpointIP);
					switch (association.protocol)
						{
							case "h323":
								// For example number 1234 gives "dial manual auto 1234 h323".
								commandToSend = "dial manual auto " +  inputData[1] +" h323";
								if(association.endpointType.ToLower().Equals("hdx"))
								{
									// HDX endpoints report an outgoing-call notification; other
									// h323 endpoints report either an active or an ended call,
									// separated by "!".
									expectedReturnData = "notification:callstatus:outgoing:";
								}
								else
								{
									expectedReturnData = "active: call[!ended: call[";
								}
								break;
							case "skinny":
								// Skinny dials omit "auto" and accept either the active or the
								// ended reply.
								commandToSend = "dial manual " +  inputData[1] +" skinny";
								expectedReturnData = "active: call[!ended: call[";
								break;
							case "sip":
								// SIP puts the number in twice, for example "dial manual sip:1234
								// 1234".
								commandToSend = "dial manual sip:" +  inputData[1] +" " + inputData[1];
								expectedReturnData = "active: call[!ended: call[";
								break;
						}
						
						// Every dial uses the "!"-separated wait, so any listed reply counts as
						// the command going through.
						multipleReturn = true;				
						break;
				case "ANSWER":
					log.Write(TraceLevel.Verbose, "[ANSWER API] Construct {0} command for endpoint {1}", inputFunction, association.endpointIP);
					// Answer expects one fixed confirmation string and uses the single-reply wait.
					commandToSend = "answer video";
					expectedReturnData = "answer incoming video call passed";
					break;
				case "HANGUP":
					log.Write(TraceLevel.Verbose, "[HANGUP API] Construct {0} command for endpoint {1}", inputFunction, association.endpointIP);
					// HDX hang-up targets the current connection ID and sends nothing when no call
					// is active, which the null check after the switch turns into a failure.
					if(association.endpointType.ToLower().Equals("hdx"))
					{
						// only send if we're actually in a call!
						if (_connectionID[0] != "Not in a call") 
						{
							// For example connection ID 2 gives "hangup video 2".
							commandToSend = "hangup video " + _connectionID[0];
							expectedReturnData = "notification:";
							multipleReturn = true;
						}
					}
					else
					{
						// Other endpoint types press the hangup button and wait for "ended: call".
						commandToSend = "button hangup";
						System.Threading.Thread.Sleep (100);
						expectedReturnData = "ended: call";
					}

					break;
				case "CAMERACONTROL":
					log.Write(TraceLevel.Verbose, "[CAMERACONTROL API] Construct {0} command for endpoint {1}", inputFunction, association.endpointIP);

					// The association's camera flag must read "yes", in any case, before any
					// camera command is sent.
					if (association.camControlAllowed.ToLower() == "yes")
					{
						bool discrteMode = false;
						// Discrete mode is requested first; if it fails this is only logged and
						// the move is still sent.
						discrteMode = setCameraMode(client);
						if (!discrteMode) 
						{ 
							log.Write(TraceLevel.Info, "[CAMERACONTROL]SET Discrete Mode FAILED");  
						}
						// controlCommand maps only six directions; any other direction returns
						// null and the command is ended after the switch.
						commandToSend = controlCommand(inputData[1]);
						expectedReturnData = "Event: "; 
						log.Write(TraceLevel.Info, "[CAMERACONTROL] SENT " + commandToSend);

					}
					else
					{
						api_result= "Camera control on this video endpoint is not allowed";
						log.Write(TraceLevel.Info, api_result);
						client.Disconnect();
						return false;
					}
					
					break;
				case "VOLUME":
					log.Write(TraceLevel.Verbose, "[CAMERACONTROL API] Construct {0} command for endpoint {1}", inputFunction, association.endpointIP);

					log.Write(TraceLevel.Info, " inputData is " + inputData[1].ToLower());
					
					// Any directive other than the four below leaves commandToSend null, so the
					// command fails after the switch.
					if (inputData[1].ToLower() == "mute")
					{	
						log.Write(TraceLevel.Info, " do mute near on");
						commandToSend = "mute near on";
						expectedReturnData = "mute near on";
					}

					else if (inputData[1].ToLower() == "unmute")
					{
						log.Write(TraceLevel.Info, " do mute near off");
						commandToSend = "mute near off";
						expectedReturnData = "mute near off";
					}
										
					else if (inputData[1].ToLower() == "up")
					{
						log.Write(TraceLevel.Info, " do volume up");
						// One volume step is not enough, so six button presses go in a single
						// command, and one "button succeeded" reply is awaited.
						commandToSend = "button volume+ volume+ volume+ volume+ volume+ volume+";
						expectedReturnData = "button succeeded";
					}
			
					else if (inputData[1].ToLower() == "down")
					{
						log.Write(TraceLevel.Info, " do volume down");
						commandToSend = "button volume- volume- volume- volume- volume- volume-";
						expectedReturnData = "button succeeded";
						// Volume down uses the "!"-aware wait, while volume up uses the
						// single-reply wait.
						multipleReturn = true;
					}

					break;
				case "HOLD":
					log.Write(TraceLevel.Verbose, "[HOLD API] Construct {0} command for endpoint {1}", inputFunction, association.endpointIP);

					// Hold is refused for every protocol except skinny.
					if (association.protocol == "skinny")
					{
						if (_connectionID[0] != "Not in a call") 
						{ 
							log.Write(TraceLevel.Info, " inputData is {0} and _connectionID[1] = {1}", inputData[1].ToLower(), _connectionID[1]);

							// A hold field other than "0" is treated as not held, so "hold" is
							// allowed; "0" is treated as held, so only "resume" is allowed; any
							// other pairing means the call is already in the requested state.
							if (_connectionID[1] != "0" && inputData[1].ToLower() == "hold")
							{
								log.Write(TraceLevel.Info, " requested call to be hold");
								commandToSend = "connection hold " + _connectionID[0] + " on";
								expectedReturnData = "COMM: connection hold " + _connectionID[0];
							}
							else if (_connectionID[1] == "0" && inputData[1].ToLower() == "resume")
							{
								log.Write(TraceLevel.Info, " requested resume");
								commandToSend = "connection hold " + _connectionID[0] + " off";
								expectedReturnData = "COMM: connection hold " + _connectionID[0];
							}
							else
							{
								api_result = "Call is in the requested state";
								log.Write(TraceLevel.Info, api_result);
								client.Disconnect();
								return false;
							}
								
						}
						else 
						{
							api_result = "No active call to place on hold";
							log.Write(TraceLevel.Error, api_result);
							client.Disconnect();
							return false;
						}
						
					}					
					else
					{
						api_result = "Video Endpoint does not support HOLD";
						log.Write(TraceLevel.Error, api_result);
						client.Disconnect();
						return false;
					}
					break;
				case "TRANSFER": //Only support skinny
					log.Write(TraceLevel.Verbose, "[TRANSFER API] Construct {0} command for endpoint {1}", inputFunction, association.endpointIP);

					// Transfer works only for skinny endpoints that are already in a call.
					if (association.protocol == "skinny")
					{
						if (_connectionID[0] != "Not in a call") 
						{ 
							log.Write(TraceLevel.Info, "(Cmd = TRANSFER) Number to transfer to = " + inputData[1]);
							// The first transfer command is sent and awaited here, outside the
							// generic send and wait below, with the old connection ID.
							commandToSend = "transfer manual " + _connectionID[0]+ " " + inputData[1];
							client.SendMessage(commandToSend); // put call on hold
							Thread.Sleep(wanDelay);
							// This WaitFor has no try block, so an exception from it escapes
							// CommandExecute without the disconnect done on other paths.
							client.WaitFor("COMM: transfer manual connID[" + _connectionID[0]+ "] Success");
							// The pause gives the endpoint time to create the second connection
							// before callinfo is queried.
							System.Threading.Thread.Sleep(1500);
							string _oldID = _connectionID[0];
							string _newID = null;
							// getCallInfo returns a connection ID different from the old one when
							// a second entry exists; null means no "callinfo:" entry was found.
							if ((_newID = getCallInfo(client, _connectionID[0])) != null)
							{
								log.Write(TraceLevel.Info, "(Cmd = TRANSFER) we did the half of the job, let' finish the business with new ID" + _newID);
								// The second transfer command uses the new ID and is sent by the
								// common send code below.
								commandToSend = "transfer manual " + _newID + " " + inputData[1];
								// Success means the endpoint reports that the original call ended,
								// for example "ended: call[2]" for old ID 2.
								expectedReturnData = "ended: call[" + _oldID + "]";
							}
							else 
							{
								api_result = "not able to retrieve 2nd connection ID";
								log.Write(TraceLevel.Error, api_result);
								client.Disconnect();
								return false;
							}
							
							
						}
						else 
						{
							api_result = "No active call to transfer";
							log.Write(TraceLevel.Error, api_result);
							client.Disconnect();
							return false;
						}
						
					}					
					else
					{
						api_result = "Video Endpoint does not support call transfer";
						log.Write(TraceLevel.Error, api_result);
						client.Disconnect();
						return false;
					}
					break;
				case "GENERIC":  // Generic commandAction
					// Allow this script developer to use the raw command that the API uses to talk
					// to the device.  Note that any number of additional commands that automatically 
					// get sent to the device (like putting call on hold when the script says transfer)
					// are not performed.
					commandToSend = inputData[1];
					// The script's expected reply is used unchanged, and a "!" in it switches to
					// the wait that accepts alternatives.
					expectedReturnData = inputData[2];
					// For example "ok!error" sets multipleReturn, so either reply counts as
					// success.
					if(inputData[2] != null && inputData[2].IndexOf("!", 0) != -1)
					{
						multipleReturn = true;
					}
					break;
				// Unknown function names are logged, and the null check below then ends the
				// command.
				default:
					log.Write(TraceLevel.Error, "[CLIENT API] Invalid command or command parsing problem");
					break;
			}

			// A single exit for every case that built no command, covering unknown directions,
			// directives, protocols and HDX hang-up without a call.
			if (commandToSend == null)
			{
				log.Write(TraceLevel.Error, "[CLIENT API] No {0} command to send for '{1}', terminating command", inputFunction, inputData[1]);
				client.Disconnect();
				return false;
			}

			log.Write(TraceLevel.Verbose, "[CLIENT API] Sending command '" + commandToSend
				+ "' to endpoint " + inputData[0] + " and waiting for '" + expectedReturnData + "'");

			// The two branches differ only in how WaitFor is called and how its return value is
			// judged.
			if (multipleReturn)
			{
				log.Write(TraceLevel.Info, "multiple return data = " + multipleReturn);
				client.SendMessage(commandToSend);
				System.Threading.Thread.Sleep(wanDelay);

				try
				{
					// With "!" as separator, any return other than -1 counts as a match.
					if (client.WaitFor(expectedReturnData,"!") == -1)
						throw new TimeoutException("Endpoint " + association.endpointIP + " did not return '" + expectedReturnData + "'");
					// Dial and hang-up pause three more seconds so the endpoint settles before the
					// session is closed.
					if (inputFunction == "DIAL" || inputFunction == "HANGUP")
					{
						System.Threading.Thread.Sleep(3000);
					}
				}
				catch (Exception ej)
				{
					log.Write(TraceLevel.Error, ej.ToString());				
					client.Disconnect();
					return false;
				}

			}
			else
			{
				log.Write(TraceLevel.Info, "multiple return data = " + multipleReturn);
				client.SendMessage(commandToSend);
				System.Threading.Thread.Sleep(wanDelay);
				
				try
				{
					// The single-reply wait counts only a return of exactly 0 as success.
					if (client.WaitFor(expectedReturnData) != 0)
						throw new TimeoutException("Endpoint " + association.endpointIP + " did not return '" + expectedReturnData + "'");
				}
				catch (Exception ej)
				{
					log.Write(TraceLevel.Error, ej.ToString());
					client.Disconnect();
					return false;
				}

			}

			log.Write(TraceLevel.Verbose, "[CLIENT API EXIT] {0} command for endpoint {1} executed successfully ",
				inputFunction, association.endpointIP);

			// Setting api_result here has no effect outside this method; only the true return
			// value reports success.
			api_result = "Command Submitted";
			client.Disconnect();
			return true;

		}

		/// <summary>
		/// Returns the endpoint row paired with a phone IP, or null when the query does not yield
		/// exactly one row.
		/// </summary>
		public DevAssociation getAssociatedData(string ipAddress) //ipAddress: ip address of IP Phone
		{
			DevAssociation data = null;
			log.Write(TraceLevel.Info, "[getAssociatedData()] Reading association information for IP Phone: " + ipAddress);

			// Both the connection and the command are disposed on every return inside this block.
			using (IDbConnection conn = configUtility.DatabaseConnect("dratavia"))
			using (IDbCommand cmd = conn.CreateCommand())
			{
				// Builds a SELECT on device_association filtered by the phone IP; the SQL text
				// comes from SqlBuilder.
				SqlBuilder selectComm = new SqlBuilder(SqlBuilder.Method.SELECT, "device_association");
				selectComm.where.Add("associated_phone_ip_address", ipAddress);
				cmd.CommandText = selectComm.ToString();

				log.Write(TraceLevel.Verbose, "[getAssociatedData()] DB Select String: " + cmd.CommandText);

				IDataReader dr = null;

				dr = cmd.ExecuteReader();
				DataTable dt = null;
				dt = Database.GetDataTable(dr);

				// The reader has already been passed to GetDataTable before this null check runs.
				if (dr == null) 
				{
					log.Write(TraceLevel.Error, "[getAssociatedData()] DataReader returns null.");
					return data;
				}

				if (dt == null) 
				{
					log.Write(TraceLevel.Error, "[getAssociatedData()] DataTable returns null.");
					return data;
				}
				else 
				if (dt.Rows.Count == 1)
				{
					// Columns are read by name, so they must match the device_association table
					// created in InitDevAsscDBActionHandler.
					data = new DevAssociation(	dt.Rows[0]["endpoint_type"].ToString(), 
												dt.Rows[0]["endpoint_ip_address"].ToString(), 
												dt.Rows[0]["endpoint_extension"].ToString(),
												dt.Rows[0]["endpoint_protocol"].ToString(), 
												dt.Rows[0]["endpoint_cameras"].ToString(), 
												dt.Rows[0]["allow_camera_control"].ToString(), 
												dt.Rows[0]["associated_phone_ip_address"].ToString(), 
												dt.Rows[0]["associated_phone_extension"].ToString(),
												dt.Rows[0]["requires_password"].ToString(),
												dt.Rows[0]["password"].ToString());

					log.Write(TraceLevel.Verbose, "[getAssociatedData()] found record for " + ipAddress );
				}
				else
				{
					// Both zero rows and duplicate rows for one phone IP land here and return
					// null.
					log.Write(TraceLevel.Error, "[getAssociatedData()] Invalid number of rows returned: " +  dt.Rows.Count.ToString());
				}

				return data;
			}
		}

		//returns true if the value holds characters such as line breaks that
		//would end or split a telnet command line
		private static bool containsControlChars(string value)
		{
			// A null value is treated as having no control characters, so callers must check for
			// null themselves.
			if (value == null)
			{
				return false;
			}
			// Char.IsControl matches carriage return, line feed, tab and other control characters,
			// any of which rejects the value.
			foreach (char c in value)
			{
				if (Char.IsControl(c))
				{
					return true;
				}
			}
			return false;
		}

		//session: telnet session used for getting the connection ID string
		//connectionID: connection ID of the current call
		private string getCallInfo (Telnet session, string connectionID) 
		{
			// Stays null when the output has no "callinfo:" entry.
			string _connectionID = null;
			log.Write(TraceLevel.Info, "[getCallInfo()] sending callinfo all");
			// The request runs on the session already open for the transfer, and the method waits
			// for the end marker before reading the last line.
			session.SendMessage("callinfo all");
			session.WaitFor("callinfo end");
			log.Write(TraceLevel.Info, "this is in GetLastLine " + session.GetLastLine);

 			// The ID is read from the character just past the marker.
 			int sourceLength = "callinfo:".Length;
 			int curpos = session.GetLastLine.IndexOf("callinfo:", 0, session.GetLastLine.Length); //find the string in the router session's log
 			if (curpos != -1)	// string found 
 			{
 				// Only one character is taken, so "callinfo:3:..." yields "3".
 				_connectionID = session.GetLastLine.Substring(curpos + sourceLength, 1); // get the first one
				log.Write(TraceLevel.Info, "[getCallInfo()] Connection ID = " + _connectionID);			
				// When the first entry is the old call, the search moves on to the next
				// "callinfo:" after it and takes its first character.
				if (_connectionID.Equals(connectionID))
				{
					log.Write(TraceLevel.Info, "[getCallInfo()] Connection ID = " + _connectionID + " same as previous one, try again");			
					// If no second entry exists, IndexOf returns -1 and the Substring below starts
					// near the beginning of the line.
					int curpos2 = session.GetLastLine.IndexOf("callinfo:", curpos + sourceLength, session.GetLastLine.Length - (curpos + sourceLength)); 
					_connectionID = session.GetLastLine.Substring(curpos2 + sourceLength, 1);
					log.Write(TraceLevel.Info, "[getCallInfo()] 2nd Connection ID = " + _connectionID);				
				}
			}
			else 
			{
 				log.Write(TraceLevel.Info, "[getCallInfo()] we are not find string callinfo:");			
			}
			return _connectionID;
		}

		//using mute near get to get the microphone mute/not mute mode
		//return true if on, return false if off
		private bool isMuted(Telnet session)
		{
			// Returns true only when the third word of the reply is "on", compared
			// case-insensitively.
			bool rt = false;
			log.Write(TraceLevel.Verbose, "[isMuted()] Checking current mute state");
			// Sends the query and waits for a line starting with "mute " before reading it.
			session.SendMessage("mute near get");
			session.WaitFor("mute ");
			System.Threading.Thread.Sleep(100);
			// For example "mute near on" splits into three words, and words[2] is "on"; a reply
			// with fewer than three words throws IndexOutOfRangeException.
			string temp = session.GetLastLine.Trim();
			string [] longstr = temp.Split(' ');
			//Can't use longstr.Length cannot get the right element of the array 
			//due to the empty space in telnet log
			log.Write(TraceLevel.Info, longstr[0]);
			log.Write(TraceLevel.Info, longstr[1]);
			log.Write(TraceLevel.Info, longstr[2]);

			if ((longstr[2]).ToLower().Equals("on")) 
			{
				rt = true;
				log.Write(TraceLevel.Info, "if on");
			}
			log.Write(TraceLevel.Info, "[isMuted()] mute is set to : " + longstr[2]);
			return rt;
		}

		//set all near camera movement to discrite mode
		//return true on success, false otherwise
		private bool setCameraMode(Telnet session)
		{
			// Puts the near camera into discrete movement mode.
			log.Write(TraceLevel.Info, "[setCameraMode()] set camera movement to discrete");
			session.SendMessage("camera " + nearCamera + " move discrete");
			// Only a WaitFor return of exactly 0 counts as success.
			if (session.WaitFor("Event: ") != 0) 
			{	
				log.Write(TraceLevel.Error, "[setCameraMode()] set discrete move failed");
				return false;
			}
			else
			{
				return true;
			}
		}

		//this is the movement command for the near camera
		//convert admin's input to the hdx's command
		private string controlCommand(string _directionToMove)
		{
			// Remains null for any direction not listed, and CommandExecute treats that as having
			// nothing to send.
			string commandString = null;
			log.Write(TraceLevel.Info, "[controlCommand()] get command string");
			// Matching ignores case, so "North" and "north" both give "camera near move up".
			switch (_directionToMove.ToLower())
			{
				case "north":
					commandString = "camera " + nearCamera + " move up"; 
					break;
				case "south":
					commandString = "camera " + nearCamera + " move down"; 
					break;
				case "east":
					commandString = "camera " + nearCamera + " move right"; 
					break;
				case "west":
					commandString = "camera " + nearCamera + " move left";
					break;
				case "zoomin":
					commandString = "camera " + nearCamera + " move zoom+"; 
					break;
				case "zoomout":
					commandString = "camera " + nearCamera + " move zoom-"; 
					break;
			}
			return commandString;
		}


		/// <summary>
		/// Returns {connection ID, hold field}, or {"Not in a call", null} when the endpoint is
		/// idle or the end marker is not matched.
		/// </summary>
		private string[] checkCallState(Telnet session)
		{
			int timedOut = -1;
			string[] _state = new string[2];
			
			log.Write(TraceLevel.Info, "[CLIENT API] Checking if endpoint is in a call");
			// The short sleep lets the command go out before waiting on either of the two replies
			// separated by "!".
			session.SendMessage("callinfo all");
			System.Threading.Thread.Sleep(50);
			// A return of 0 means the first alternative, "callinfo end", was matched.
			timedOut = session.WaitFor("callinfo end!system is not in a call","!");
			
			// The text between the markers is split on ':', and fields 1 and 4 are kept; for
			// example "a:2:c:d:0" gives ID "2" and hold field "0", while fewer than five fields
			// throws.
			if (timedOut == 0)
			{
				// Get Call State string from session
				string _callInfo = FindStringBetween2(session.SessionLog, "callinfo begin", "callinfo end", "invalid data");
				//split _callInfo
				string [] words = _callInfo.Split(colonDelimiter);
				// get connection ID = _words[1]
				_state[0] = words[1];
				// get "xAx" string and save it for command "connection hold"
				_state[1] = words[4];
				log.Write(TraceLevel.Info, "[CLIENT API] Active call found, call ID: " + _state[0]);
				return _state;
			}
			else 
			{
				log.Write(TraceLevel.Verbose, "[CLIENT API] No Active call found");
				// Element 1 is left null here; HOLD reads it only when a call is active.
				_state[0] = "Not in a call";
				return _state;
			}
		}


		/// <summary>
		/// Returns the trimmed text between the first StartingString and the next EndingString
		/// after it, matched without regard to case, or ReturnIfNotFound.
		/// </summary>
		public string FindStringBetween2(string  searchstring, string  StartingString, 
			string EndingString, string ReturnIfNotFound)
		{
			log.Write(TraceLevel.Verbose, "[FINDSTRING] Start string: " + StartingString
				+ "\r\nEnding String: " + EndingString + "\r\nIn String: " + searchstring);
			// Searching a lower-cased copy keeps the indices valid for the original string, so
			// Substring can cut the original text.
			int _startAt = searchstring.ToLower().IndexOf(StartingString.ToLower());
			if (_startAt == -1)
			{
				log.Write(TraceLevel.Verbose, "[FINDSTRING] Start string: " + StartingString
					+ "\r\nEnding String: " + EndingString + "\r\nNot Found");
				return ReturnIfNotFound;
			}

			// Skips past the start marker so that the result does not include it.
			_startAt = _startAt + StartingString.Length;
			// The end marker is searched only after the start marker, so an end marker that comes
			// earlier is ignored.
			int _endingAt = searchstring.ToLower().IndexOf(EndingString.ToLower(), _startAt);

			if (_endingAt == -1)
				return ReturnIfNotFound;

			log.Write(TraceLevel.Verbose, "[FINDSTRING] Found Substring: " + 
				searchstring.Substring(_startAt, _endingAt - _startAt).Trim());

			// For example "x CallInfo Begin 1:2 callinfo end" with the begin and end markers gives
			// "1:2".
			return searchstring.Substring(_startAt, _endingAt - _startAt).Trim();
		}


		/// <summary>
		/// Returns true only when product_key has a row whose license number and key are both
		/// non-blank and the validator accepts them.
		/// </summary>
		public bool licensingPassed() 
		{
			bool passed = false;
			string keycode = null;
			string licenseNumber = null;

			log.Write(TraceLevel.Info, "[licensingPassed()] Retrieve license number and key code from database");

			// Uses the same named database connection as getAssociatedData.
			using (IDbConnection conn = configUtility.DatabaseConnect("dratavia"))
			using (IDbCommand cmd = conn.CreateCommand())
			{
				// Selects the whole product_key table; only the first row returned is used.
				SqlBuilder licenseComm = new SqlBuilder(SqlBuilder.Method.SELECT, "product_key");
				cmd.CommandText = licenseComm.ToString();

				log.Write(TraceLevel.Verbose, "[licensingPassed()] DB Select String: " + cmd.CommandText);

				IDataReader dr = null;

				dr = cmd.ExecuteReader();
				DataTable dt = null;
				dt = Database.GetDataTable(dr);
				
				// An empty table gives false without calling the validator.
				if (dt.Rows.Count != 0)
				{
					keycode = dt.Rows[0]["licensekey"].ToString();
					licenseNumber = dt.Rows[0]["licensenumber"].ToString();

					if (licenseNumber != null && keycode != null)
					{
						// Values that are empty or only whitespace are refused before validation.
						if (licenseNumber.Trim().Length > 0 && keycode.Trim().Length > 0)
						{
							// The license number and key go to the validator as read, without
							// trimming.
							passed = validator.validateLicense(licenseNumber, keycode);
						}
						else
						{
							log.Write(TraceLevel.Error, "[licensingPassed()] Invalid License: " + licenseNumber);
						}
					}
					else
					{
						log.Write(TraceLevel.Error, "[licensingPassed()] Invalid License: " + licenseNumber);
					}

				}
				else 
				{ 
					log.Write(TraceLevel.Error, "[licensingPassed()] product_key table is empty. Table row counet = " + dt.Rows.Count);							

				}
			}
			return passed;
		}

		/// <summary>
		/// Create Database table if not exists
		/// </summary>
		/// <param name="action">ActionBase ref</param>
		[ResultData("ReturnValue", typeof(string), "Success Indicator")]
		protected void InitDevAsscDBActionHandler(ActionBase action)
		{
			// Any failure in either batch is caught and reported as a false response carrying the
			// SQL error message.
			try
			{
				// Connects through the "mce" connection because the dratavia database may not
				// exist yet.
				using (IDbConnection dbObj = configUtility.DatabaseConnect("mce"))
				{
					log.Write(TraceLevel.Info, "[DATABASE] try to connect to mce");

					using (IDbCommand dbCmd = dbObj.CreateCommand())
					{
						// One batch creates the database, grants table privileges, switches to it
						// and creates device_association with the columns getAssociatedData reads,
						// so it runs only once, when the database is absent.
						dbCmd.CommandText = "create database dratavia; grant select, insert, update, delete on `dratavia`.* to dratavia identified by 'dratavia'; use dratavia; CREATE TABLE `device_association` (`devassociation_id` int(11) NOT NULL auto_increment," +
							"`endpoint_type` text NOT NULL," +
							"`endpoint_ip_address` text NOT NULL," + 
							"`endpoint_extension` text NOT NULL," +
							"`endpoint_protocol` enum('h323','skinny','sip') NOT NULL," +
							"`endpoint_cameras` text NOT NULL, " +
							"`allow_camera_control` text NOT NULL, " +
							"`associated_phone_ip_address` text NOT NULL," +
							"`associated_phone_extension` text NOT NULL, " +
							"`requires_password` text NOT NULL, " +								
							"`password` text NOT NULL, " +								
							"PRIMARY KEY  (`devassociation_id`)) " + 
							"ENGINE=InnoDB DEFAULT CHARSET=latin1;";
						dbCmd.ExecuteNonQuery();
						log.Write(TraceLevel.Info, "[DATABASE] Device association database has been created");

					}

					// Runs on the same connection after the first batch, so it creates product_key
					// in the database that batch switched to.
					using (IDbCommand dbCmd1 = dbObj.CreateCommand())
					{
						// Defines the licensekey and licensenumber columns that licensingPassed
						// reads.
						dbCmd1.CommandText = "CREATE TABLE `product_key` (`keyid` int(11) NOT NULL auto_increment, " +
							"`licensekey` varchar(25) NOT NULL, " +
							"`licensenumber` varchar(25) NOT NULL, " + 
							"PRIMARY KEY  (`keyid`)) ENGINE=InnoDB DEFAULT CHARSET=latin1;";
						dbCmd1.ExecuteNonQuery();
					}
				} 
				// Reports success only after both tables are created.
				Field ret = new Field("ReturnValue", "Database Created");
				action.SendResponse(true, ret);
			}
			catch (Exception e)
			{
				log.Write(TraceLevel.Error, "[DATABASE] SQL error: " + e.Message);
				Field ret = new Field("ReturnValue", "SQL error: " + e.Message);
				action.SendResponse(false, ret);
			}
		}

		#endregion		

		/// <summary>
		/// Signature shared by CommandExecute and the pool requests; the posted object array
		/// supplies these three arguments in this order.
		/// </summary>
		protected delegate bool CommandDelegate(SyncAction action, string commandFunction, string[] commandParams);
	}
}
