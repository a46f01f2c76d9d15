using System;
using System.Linq;
using Alvavan.Messaging;
using MySql.Data.MySqlClient;
using ProviderHost;
using Xunit;

namespace Tests
{
	public class ProviderJobs
	{
		[Fact]
		public void InitDevAsscDB_CreatesTheDatabaseOnce()
		{
			Assert.Equal("Database Created", Host.ResetDatabase().Response);
			Host.AddAssociation("h323", "Yes", "10.0.0.5", "No", "none");

			// A second run must report the MySQL error text and leave the existing row in place.
			Host again = Host.Run("InitDevAsscDB");

			Assert.Equal("SQL error: Can't create database 'dratavia'; database exists", again.Response);
			Assert.Equal(1L, Convert.ToInt64(Host.Sql("dratavia", "SELECT COUNT(*) FROM device_association")));
			// Logs in with the user InitDevAsscDB created, which may read product_key but not drop
			// it.
			using (MySqlConnection conn = new MySqlConnection("server=127.0.0.1;uid=dratavia;pwd=dratavia;database=dratavia"))
			{
				conn.Open();
				Assert.Equal(0L, Convert.ToInt64(new MySqlCommand("SELECT COUNT(*) FROM product_key", conn).ExecuteScalar()));
				Assert.Throws<MySqlException>(() => new MySqlCommand("DROP TABLE product_key", conn).ExecuteNonQuery());
			}
		}

		[Fact]
		public void GenericAction_SendsTheCommandToTheAssociatedEndpoint()
		{
			Host.ResetDatabase();
			Host.AddAssociation("h323", "Yes", "10.0.0.5", "No", "none");
			using (VideoEndpoint endpoint = new VideoEndpoint())
			{
				// The field name starts with a lower-case o here and an upper-case one elsewhere,
				// so both spellings must reach the job.
				Host run = Host.Run("GenericAction", "originatingIPAddress=10.0.0.5",
					"GenericCommand=button near", "GenericExpectedReturn=button near");

				Assert.Equal(100, Private.Field(run.Provider, "wanDelay"));
				Assert.Equal("Command Submitted", run.Response);
				// The endpoint first gets "callinfo all" and then the command; Received(2) waits
				// for those two lines after its listening line.
				Assert.Equal(new[] { "received: callinfo all", "received: button near" }, endpoint.Received(2));
				Assert.EndsWith("[CLIENT API EXIT] GENERIC command for endpoint 127.0.0.1 executed successfully", run.Log.TrimEnd());
			}
		}

		[Fact]
		public void GenericAction_TwoInARowEachSendTheirOwnCommand()
		{
			Host.ResetDatabase();
			Host.AddAssociation("h323", "Yes", "10.0.0.5", "No", "none");
			using (VideoEndpoint endpoint = new VideoEndpoint())
			{
				Host host = new Host();
				// Both jobs share one provider. The lines are filtered and sorted because the two
				// commands may arrive in either order; Received(4) allows two callinfo lines plus
				// two commands.
				foreach (string command in new[] { "button near", "button far" })
					Program.Dispatch(host.Provider, new[] { "GenericAction", "OriginatingIPAddress=10.0.0.5", "GenericCommand=" + command, "GenericExpectedReturn=" + command });
				host.Stop();

				Assert.Equal(new[] { "received: button far", "received: button near" }, endpoint.Received(4).Where(line => line.Contains("button")).OrderBy(line => line));
			}
		}

		[Fact]
		public void GenericAction_SendsTheRowsPasswordFirst()
		{
			Host.ResetDatabase();
			Host.AddAssociation("h323", "Yes", "10.0.0.5", "Yes", "secret");
			using (VideoEndpoint endpoint = new VideoEndpoint("secret"))
			{
				Host.Run("GenericAction", "OriginatingIPAddress=10.0.0.5", "GenericCommand=x", "GenericExpectedReturn=x");

				// With requires_password "Yes", the row's password is sent before anything else.
				Assert.Equal(new[] { "password: secret", "received: callinfo all", "received: x" }, endpoint.Received(3));
			}
		}

		[Fact]
		public void GenericAction_FromAPhoneWithNoRowReachesNoEndpoint()
		{
			Host.ResetDatabase();
			Host.AddAssociation("h323", "Yes", "10.0.0.5", "No", "none");
			using (VideoEndpoint endpoint = new VideoEndpoint())
			{
				Host run = Host.Run("GenericAction", "OriginatingIPAddress=10.0.0.9", "GenericCommand=x", "GenericExpectedReturn=x");

				Assert.Contains("[CLIENT API] Retrive data from DB failed", run.Log);
				Assert.Empty(endpoint.Received());
			}
		}

		[Theory]
		[InlineData("DialVideoNumber")]
		[InlineData("AnswerVideoCall")]
		[InlineData("HangupVideoCall")]
		[InlineData("MoveVideoCamera")]
		[InlineData("VideoVolumeAdjust")]
		[InlineData("VideoCallHold")]
		[InlineData("VideoCallTransfer")]
		public void LicensedActions_AnswerInvalidLicenseWithNoLicenceStored(string name)
		{
			Host.ResetDatabase();

			// NumberToDial is passed to every job, even those that dial nothing; with no licence
			// stored, each must answer "Invalid License".
			Host run = Host.Run(name, "OriginatingIPAddress=10.0.0.5", "NumberToDial=5551234");

			Assert.Equal("Invalid License", run.Response);
			Assert.Contains("product_key table is empty", run.Log);
		}

		[Fact]
		public void Validator_RefusesAStoredLicence()
		{
			Host.ResetDatabase();
			Host.Sql("dratavia", "INSERT INTO product_key (licensekey, licensenumber) VALUES (@p0, @p1)",
				"AAAA-BBBB-CCCC-DDDD-EEEE", "X1234-ABCD-EFGH-IJKL");

			// A stored licence that the provider's check rejects must give the same answer as no
			// licence at all.
			Host run = Host.Run("DialVideoNumber", "OriginatingIPAddress=10.0.0.5", "NumberToDial=5551234");

			Assert.Equal("Invalid License", run.Response);
			Assert.Contains("License Key Failed for v1.0! Keys does not match!", run.Log);
		}
	}

	public class CommandRules
	{
		private static bool Execute(string function, string protocol, string camControl, params string[] data)
		{
			// Each call rebuilds the database, so the two camera calls below each start with one
			// fresh row. The data is the phone address followed by the command value.
			Host.ResetDatabase();
			Host.AddAssociation(protocol, camControl, "10.0.0.5", "No", "none");
			Host host = new Host();
			bool done = host.Provider.CommandExecute(new SyncAction(new ActionMessage(function)), function, data);
			host.Stop();
			return done;
		}

		[Fact]
		public void Hold_IsRefusedOnAnEndpointThatIsNotSkinny()
		{
			using (VideoEndpoint endpoint = new VideoEndpoint())
			{
				// Refused on an h323 row, after only the callinfo query reached the endpoint.
				Assert.False(Execute("HOLD", "h323", "Yes", "10.0.0.5", "hold"));
				Assert.Equal(new[] { "received: callinfo all" }, endpoint.Received(1));
			}
		}

		[Fact]
		public void CameraControl_IsRefusedWhenNotAllowedOrForAnUnknownDirection()
		{
			using (VideoEndpoint endpoint = new VideoEndpoint())
			{
				Assert.False(Execute("CAMERACONTROL", "h323", "No", "10.0.0.5", "north"));
				Assert.Equal(new[] { "received: callinfo all" }, endpoint.Received(1));
				// With control allowed, "center" still returns false, yet "camera near move
				// discrete" was sent first. The same endpoint process serves both calls, so its
				// lines build up across them.
				Assert.False(Execute("CAMERACONTROL", "h323", "Yes", "10.0.0.5", "center"));
				Assert.Equal(new[] { "received: callinfo all", "received: callinfo all", "received: camera near move discrete" }, endpoint.Received(3));
			}
		}

		[Fact]
		public void Dial_SendsTheSkinnyDialCommand()
		{
			using (VideoEndpoint endpoint = new VideoEndpoint())
			{
				// The stand-in never answers that the call is active, so the dial is reported failed.
				Assert.False(Execute("DIAL", "skinny", "Yes", "10.0.0.5", "5551234"));
				// The dial line carries the number and then the protocol, skinny.
				Assert.Equal("received: dial manual 5551234 skinny", endpoint.Received(2).Last());
			}
		}

		[Fact]
		public void FindStringBetween2_ReturnsTheTrimmedTextBetweenOrTheFallback()
		{
			// Stopped at once; the provider only needs to exist for the string helper.
			Host host = new Host();
			host.Stop();
			// The start marker matches regardless of case, and the text between the markers comes
			// back trimmed. A missing start or end marker gives the fallback.
			Assert.Equal("call:1:x", host.Provider.FindStringBetween2("CALLINFO BEGIN call:1:x callinfo end", "callinfo begin", "callinfo end", "none"));
			Assert.Equal("none", host.Provider.FindStringBetween2("callinfo end", "callinfo begin", "callinfo end", "none"));
			Assert.Equal("none", host.Provider.FindStringBetween2("callinfo begin call", "callinfo begin", "callinfo end", "none"));
		}
	}
}
