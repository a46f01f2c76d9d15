using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using PCEAdmin;
using Xunit;

namespace Tests
{
	public class FormJobs
	{
		/// <summary>
		/// Goes through Private.Field, so a wrong name ends in a NullReferenceException and a field
		/// that is not a Control in an InvalidCastException.
		/// </summary>
		private static Control Get(peadcmainform form, string name)
		{
			return (Control)Private.Field(form, name);
		}

		/// <summary>
		/// Calls the handler with the form as sender and EventArgs.Empty, so it runs even while the
		/// button is hidden or disabled; any message box it shows is closed by Ui's timer, which is
		/// what lets the call return.
		/// </summary>
		private static void Click(peadcmainform form, string handler)
		{
			Private.Call(form, handler, form, EventArgs.Empty);
		}

		/// <summary>
		/// Names and texts alternate: Type(form, "a", "1", "b", "2") sets a to 1, then b to 2. An
		/// odd count throws IndexOutOfRangeException on the last name.
		/// </summary>
		private static void Type(peadcmainform form, params string[] pairs)
		{
			for (int i = 0; i < pairs.Length; i += 2)
				Get(form, pairs[i]).Text = pairs[i + 1];
		}

		/// <summary>The form as Main creates it, shown, connected to 127.0.0.1.</summary>
		private static peadcmainform Connected()
		{
			// Must run on the Ui thread, since it creates and shows a window; the connect
			// handler's outcome is only visible through ui.Messages and the controls' state.
			peadcmainform form = new peadcmainform();
			form.Show();
			Type(form, "cuaeServerIPAddress", "127.0.0.1");
			Click(form, "connectButton_Click");
			return form;
		}

		/// <summary>One row in a new database, then the body on the connected form.</summary>
		private static void WithRow(string protocol, Action<Ui, peadcmainform> body)
		{
			Host.ResetDatabase();
			Host.AddAssociation(protocol, "Yes", "10.0.0.5", "No", "none");
			Ui.Run(ui =>
			{
				using (peadcmainform form = Connected())
					body(ui, form);
			});
		}

		private static ListBox List(peadcmainform form)
		{
			return (ListBox)Get(form, "ipAddressList");
		}

		private static string Stored(string column, string whereColumn, string value)
		{
			// Reads device_association directly, bypassing the form. When no row matches,
			// ExecuteScalar gives null, and Convert.ToString turns that into an empty string.
			return Convert.ToString(Host.Sql("dratavia", "SELECT " + column + " FROM device_association WHERE " + whereColumn + " = @p0", value));
		}

		[Fact]
		public void Start_OpensTheWindowAndWritesTheRegistryValue()
		{
			Registry.CurrentUser.CreateSubKey(@"Software\Dratavia\PCEAdmin").SetValue("CUAEIPAddress", "x");
			Ui.Run(ui =>
			{
				using (peadcmainform form = new peadcmainform())
				{
					form.Show();
					Assert.Equal("Dratavia CUAE Endpoint Administrator", form.Text);
					Assert.NotNull(form.Icon);
				}
			});
			// Read after Ui.Run has returned and the form is disposed, so this is what is left
			// once the window has closed.
			Assert.Equal("0.0.0.0", Registry.CurrentUser.OpenSubKey(@"Software\Dratavia\PCEAdmin").GetValue("CUAEIPAddress"));
		}

		[Fact]
		public void Connect_ListsTheRowsAndLoadsTheLicenceTab()
		{
			WithRow("skinny", (ui, form) =>
			{
				// A successful connect is expected to show no message box at all.
				Assert.Empty(ui.Messages);
				Assert.Equal(new object[] { "127.0.0.1 (2001)" }, List(form).Items.Cast<object>());
				Assert.False(Get(form, "connectButton").Enabled);
				Assert.True(Get(form, "newRecordButton").Visible);
				((TabControl)Get(form, "tabControl1")).SelectedIndex = 1;
				// The line above selects the second tab. ResetDatabase leaves product_key empty,
				// so the form should then report keyNotFound and offer the save button.
				Assert.True(form.keyNotFound);
				Assert.True(Get(form, "buttonSaveLicense").Visible);
			});
		}

		[Fact]
		public void Connect_ShowsAnErrorForABadAddressOrNoServer()
		{
			Ui.Run(ui =>
			{
				using (peadcmainform form = new peadcmainform())
				{
					form.Show();
					// Each address is expected to give one message, in order: empty text; an octet
					// above 255; and a valid address with no server, whose message begins "Unknown
					// Error". The connect button must still be enabled afterwards.
					foreach (string address in new[] { "", "300.1.1.1", "127.0.0.2" })
					{
						Type(form, "cuaeServerIPAddress", address);
						Click(form, "connectButton_Click");
					}
					Assert.Equal(new[] { "IP address is required!", "The IP address you entered is invalid!" }, ui.Messages.Take(2));
					Assert.StartsWith("Unknown Error", ui.Messages[2]);
					Assert.True(Get(form, "connectButton").Enabled);
				}
			});
		}

		[Fact]
		public void SelectAndClear_FillTheFieldsThenTheDefaults()
		{
			Host.ResetDatabase();
			Host.AddAssociation("skinny", "Yes", "10.0.0.5", "No", "none");
			Host.AddAssociation("sip", "No", "10.0.0.6", "Yes", "secret");
			Ui.Run(ui =>
			{
				using (peadcmainform form = Connected())
				{
					List(form).SelectedIndex = 0;
					Assert.Equal("SCCP", Get(form, "endpointProtocol").Text);
					Assert.Equal("10.0.0.5", Get(form, "associatedPhoneIPAddress").Text);
					List(form).SelectedIndex = 1;
					Assert.Equal("H.323", Get(form, "endpointProtocol").Text);
					Assert.Equal("secret", Get(form, "endpointPassword").Text);

					// Clear must empty the free-text fields and put the four choice fields back to
					// VSX, SCCP, Yes and No.
					Click(form, "clearButton_Click");

					Assert.Equal("", Get(form, "associatedPhoneIPAddress").Text);
					Assert.Equal(new[] { "VSX", "SCCP", "Yes", "No" }, new[] { "endpointType", "endpointProtocol", "allowCameraControl", "requiresPassword" }.Select(n => Get(form, n).Text));
				}
			});
		}

		[Fact]
		public void AddNew_ChecksTheInputThenStoresTheRow()
		{
			WithRow("h323", (ui, form) =>
			{
				Click(form, "clearButton_Click");
				Type(form, "endpointIPAddress", "127.0.0.1", "endpointExtension", "2002");
				// One click is expected to raise two boxes in turn: the missing-field warning,
				// then the duplicate message, even though the stored row's extension is 2001, not
				// 2002.
				Click(form, "newRecordButton_Click");
				Assert.Equal(new[] { "Please enter required device association information!", "This endpoint already exists in the database!" }, ui.Messages);

				ui.Messages.Clear();
				Type(form, "endpointIPAddress", "10.1.1.1", "associatedPhoneIPAddress", "10.0.0.7", "associatedPhoneExtension", "3002");
				// Ui.Answer is "Yes", so the confirmation is accepted. The protocol field still
				// holds the cleared default SCCP, so the row is expected to be stored as "skinny".
				Click(form, "newRecordButton_Click");

				Assert.Equal(new[] { "A new record will be added to database! Press Yes to submit." }, ui.Messages);
				Assert.Equal("skinny", Stored("endpoint_protocol", "endpoint_ip_address", "10.1.1.1"));
				Assert.Contains("10.1.1.1 (2002)", List(form).Items.Cast<object>());
			});
		}

		[Fact]
		public void UpdateAndDelete_ChangeTheSelectedRow()
		{
			WithRow("skinny", (ui, form) =>
			{
				// What the reload's Items.Clear does to a selection on .NET.
				List(form).SelectedIndex = 0;
				List(form).SelectedIndex = -1;
				// With nothing selected, both handlers must refuse with a message and leave the
				// row alone.
				Click(form, "updateButton_Click");
				Click(form, "deleteButton_Click");
				Assert.Equal(new[] { "Please select an endpoint to update.", "Please select an endpoint to delete." }, ui.Messages);

				List(form).SelectedIndex = 0;
				// The displayed protocol "H.323" is expected to be stored as "h323", and the list
				// reloads showing the new extension.
				Type(form, "endpointExtension", "2009", "endpointProtocol", "H.323");
				Click(form, "updateButton_Click");
				Assert.Equal("h323", Stored("endpoint_protocol", "endpoint_extension", "2009"));
				Assert.Equal(new object[] { "127.0.0.1 (2009)" }, List(form).Items.Cast<object>());

				// Selected again because the reload after the update clears the selection; the
				// delete is confirmed with Yes.
				List(form).SelectedIndex = 0;
				Click(form, "deleteButton_Click");
				Assert.Equal("0", Convert.ToString(Host.Sql("dratavia", "SELECT COUNT(*) FROM device_association")));
				Assert.Empty(List(form).Items);
			});
		}

		[Fact]
		public void Licence_IsCheckedStoredThenUnlockedAndUpdated()
		{
			Host.ResetDatabase();
			// Field names and texts for Type. The number has one five-character part and three of
			// four; the key has five parts of four.
			string[] number = { "textBoxNum1", "X1234", "textBoxNum2", "ABCD", "textBoxNum3", "EFGH", "textBoxNum4", "IJKL" };
			string[] key = { "textBoxKey1", "AAAA", "textBoxKey2", "BBBB", "textBoxKey3", "CCCC", "textBoxKey4", "DDDD", "textBoxKey5", "EEEE" };
			Ui.Run(ui =>
			{
				using (peadcmainform form = Connected())
				{
					Type(form, number);
					// First save: only the key is short. Second save: the number is short and the
					// key is still short, yet only the number message is expected, so the number
					// is checked before the key.
					Type(form, "textBoxKey1", "AAA");
					Click(form, "buttonSaveLicense_Click");
					Type(form, "textBoxNum1", "X123");
					Click(form, "buttonSaveLicense_Click");
					Assert.Equal(new[] { "Please enter a valid Key!", "Please enter a valid License Number!" }, ui.Messages);

					Type(form, number);
					Type(form, key);
					// The parts are expected to be stored joined by hyphens, as the two queries
					// below show.
					Click(form, "buttonSaveLicense_Click");
				}
				Assert.Equal("X1234-ABCD-EFGH-IJKL", Convert.ToString(Host.Sql("dratavia", "SELECT licensenumber FROM product_key")));
				Assert.Equal("AAAA-BBBB-CCCC-DDDD-EEEE", Convert.ToString(Host.Sql("dratavia", "SELECT licensekey FROM product_key")));

				// A fresh form loads the stored licence read-only. Clicking the first number box
				// and the first key box unlocks the other parts of each.
				using (peadcmainform form = Connected())
				{
					Assert.Equal("EEEE", Get(form, "textBoxKey5").Text);
					Assert.True(((TextBox)Get(form, "textBoxNum2")).ReadOnly);
					Click(form, "textBoxNum1_Click");
					Click(form, "textBoxKey1_Click");
					Assert.False(((TextBox)Get(form, "textBoxNum2")).ReadOnly);
					Assert.False(((TextBox)Get(form, "textBoxKey5")).ReadOnly);
					Type(form, "textBoxNum2", "WXYZ", "textBoxKey5", "FFFF");
					Click(form, "buttonSaveLicense_Click");
				}
			});
			// Checked after the UI thread ends. Saving an existing licence must replace the one
			// row, not add a second.
			Assert.Equal("X1234-WXYZ-EFGH-IJKL", Convert.ToString(Host.Sql("dratavia", "SELECT licensenumber FROM product_key")));
			Assert.Equal("AAAA-BBBB-CCCC-DDDD-FFFF", Convert.ToString(Host.Sql("dratavia", "SELECT licensekey FROM product_key")));
			Assert.Equal(1L, Convert.ToInt64(Host.Sql("dratavia", "SELECT COUNT(*) FROM product_key")));
		}

		[Fact]
		public void ValidatingAndExit_SetAndClearTheErrorIconsThenClose()
		{
			Ui.Run(ui =>
			{
				// Not in a using, because exitButton_Click is expected to dispose the form itself.
				peadcmainform form = new peadcmainform();
				form.Show();
				ErrorProvider errors = (ErrorProvider)Private.Field(form, "errorProvider1");
				Type(form, "endpointIPAddress", "10.0.0.256", "endpointExtension", "12a");
				Private.Call(form, "endpointIPAddress_Validating", form, new System.ComponentModel.CancelEventArgs());
				Private.Call(form, "endpointExtension_Validating", form, new System.ComponentModel.CancelEventArgs());
				Assert.Equal("Please enter a valid IP address.", errors.GetError(Get(form, "endpointIPAddress")));
				Assert.Equal("Extension number must be numerical.", errors.GetError(Get(form, "endpointExtension")));

				Type(form, "endpointIPAddress", "10.0.0.25");
				// A corrected address must clear that control's error, leaving an empty string.
				Private.Call(form, "endpointIPAddress_Validating", form, new System.ComponentModel.CancelEventArgs());
				Assert.Equal("", errors.GetError(Get(form, "endpointIPAddress")));

				Click(form, "exitButton_Click");
				Assert.True(form.IsDisposed);
			});
		}
	}

	public class FormRules
	{
		private static bool Check(string method, string value)
		{
			Type type = typeof(peadcmainform);
			// Builds the form without running its constructor, so no window, controls, registry or
			// database are touched. A validator that read an instance field would see only its
			// default value. Private.Call finds only non-public instance methods.
			object form = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
			return (bool)Private.Call(form, method, value);
		}

		[Fact]
		public void IsValidIPAddress_TakesFourOctetsUpTo255WithANonZeroFirst()
		{
			Assert.True(Check("IsValidIPAddress", "127.0.0.1"));
			Assert.True(Check("IsValidIPAddress", "255.255.255.0"));
			// Rejected for a zero first octet, an octet of 256, only three parts, and a leading
			// space.
			Assert.False(Check("IsValidIPAddress", "0.1.1.1"));
			Assert.False(Check("IsValidIPAddress", "10.0.0.256"));
			Assert.False(Check("IsValidIPAddress", "10.0.0"));
			Assert.False(Check("IsValidIPAddress", " 10.0.0.1"));
		}

		[Fact]
		public void ValidateLicenseNumberAndKey_TakeOnlyFullUpperCaseParts()
		{
			// Validators get the text without hyphens. A number is 17 characters starting with X,
			// all upper case; a key is 20 characters, with no hyphen.
			Assert.True(Check("ValidateLicenseNumber", "X1234ABCDEFGHIJKL"));
			Assert.False(Check("ValidateLicenseNumber", "Y1234ABCDEFGHIJKL"));
			Assert.False(Check("ValidateLicenseNumber", "X1234ABCDEFGHIJK"));
			Assert.False(Check("ValidateLicenseNumber", "X1234abcdEFGHIJKL"));
			Assert.True(Check("ValidateLicenseKey", "AAAABBBBCCCCDDDD0000"));
			Assert.False(Check("ValidateLicenseKey", "AAAABBBBCCCCDDDD000"));
			Assert.False(Check("ValidateLicenseKey", "AAAABBBBCCCCDDDD00-0"));
		}
	}
}
