/*
 * A single Windows Forms window edits two MySQL tables on a server whose address the user types:
 * endpoint association rows on one tab and one license key row on the other. Connect checks the
 * address, opens the shared connection, and then retrieve_query and retrieveLicenseKey each
 * confirm their table exists, fill a DataSet through the one shared adapter and copy the rows into
 * the controls. The add, update and delete handlers first change the cached DataTable, then set
 * the adapter's matching command with parameters taken from the boxes, call Update and reload the
 * table. The connection, adapter, cached tables, the chosen devassociationId and key_id, and the
 * flags dbconneted, keyNotFound and keyTableExist are shared form state, so every handler depends
 * on a successful Connect having run first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System.Text.RegularExpressions;

namespace PCEAdmin
{
	/// <summary>
	/// Holds both the controls and all database access, and every handler runs on the UI thread.
	/// The Application.DoEvents calls after long steps let pending window messages such as repaints
	/// run before the handler returns.
	/// </summary>
	public class peadcmainform : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared captions: questions and confirmations use msgboxTitle, and every error box uses
		/// msgboxErrTitle.
		/// </summary>
		public static string msgboxTitle="Dratavia CUAE Endpoint Administrator";
		public static string msgboxErrTitle="Dratavia CUAE Endpoint Administrator Error";

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.TabPage tabPageDevAssoc;
		private System.Windows.Forms.TabPage tabPageLicesne;


		//Declarion of DataAdpater, DataSet etc for MySql
		public MySqlConnection conn= new MySqlConnection();
		/// <summary>
		/// One adapter serves both tables. Each operation sets the command it needs (SelectCommand,
		/// InsertCommand, UpdateCommand or DeleteCommand) just before it calls Fill or Update.
		/// </summary>
		public MySqlDataAdapter adapter = new MySqlDataAdapter();

		/// <summary>
		/// Replaced by every retrieve_query and holds only the device association table, which
		/// deviceTable points into.
		/// </summary>
		public DataSet    drataviaDataSet ;

		public DataSet    dataSet ;
		/// <summary>
		/// The current device association rows. The list box shows row i at index i.
		/// </summary>
		public DataTable  deviceTable ;
		/// <summary>
		/// The product key table inside key_dataset, set by PopulateKey. DoAddKey adds its new row
		/// here.
		/// </summary>
		public DataTable  dt;

		/// <summary>
		/// The row last picked in the list, or the row being deleted.
		/// </summary>
		public DataRow targetRow;

		/// <summary>
		/// Table names are joined straight into the SQL text, so they must match the schema
		/// exactly.
		/// </summary>
		public string     deviceAssocTable="device_association";
		public string     productKeyTable="product_key";

		/// <summary>
		/// Created once for the life of the form. Unlike drataviaDataSet, it is never replaced
		/// between loads.
		/// </summary>
		public DataSet key_dataset = new DataSet();

		/// <summary>
		/// Set only by a successful open_database and never cleared. The license box click handlers
		/// check it before unlocking anything.
		/// </summary>
		public bool dbconneted=false;
		/// <summary>
		/// True while the product key table has no row. buttonSaveLicense_Click then inserts
		/// instead of updating.
		/// </summary>
		public bool keyNotFound=false;
		/// <summary>
		/// Set once retrieveLicenseKey finds the product key table. textBoxNum1_Click requires it.
		/// </summary>
		public bool keyTableExist=false;

		/// <summary>
		/// The server address from the last open_database call. It is used as the server part of
		/// the connection string.
		/// </summary>
		public string ipAddress;
		/// <summary>
		/// Keeps its last value after the list reloads and loses its selection, until another row
		/// is picked.
		/// </summary>
		public int devassociationId;
		/// <summary>
		/// The keyid of the first product key row, set by PopulateKey and used in the WHERE clause
		/// of DoUpdateKey.
		/// </summary>
		public int key_id;

		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private Label label8;
		private Label label9;
		private Label label10;
		private Label label11;
		private Label label12;
		private ListBox ipAddressList;
		private Button newRecordButton;
		private Button updateButton;
		private Button deleteButton;
		private Button clearButton;
		private Label label13;
		private Label label14;
		private Label label15;
		private Label label16;
		private Button buttonSaveLicense;
		private ErrorProvider errorProvider1;
		private Splitter splitter1;
		private Button connectButton;
		private Button exitButton;
		private ComboBox requiresPassword;
		private ComboBox allowCameraControl;
		private ComboBox endpointProtocol;
		private ComboBox endpointType;
		private TextBox endpointPassword;
		private TextBox associatedPhoneExtension;
		private TextBox associatedPhoneIPAddress;
		private TextBox numberOfCamera;
		private TextBox endpointExtension;
		private TextBox endpointIPAddress;
		private TextBox cuaeServerIPAddress;
		TextBox textBoxKey5;
		TextBox textBoxKey4;
		TextBox textBoxKey3;
		TextBox textBoxKey2;
		TextBox textBoxKey1;
		Label label17;
		Label label18;
		Label label19;
		Label label20;
		Label label21;
		TextBox textBoxNum1;
		TextBox textBoxNum2;
		TextBox textBoxNum3;
		TextBox textBoxNum4;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Opened writable so SetValue can store the address. It is null when the key does not
		/// exist yet.
		/// </summary>
		RegistryKey rKey=Registry.CurrentUser.OpenSubKey(@"Software\Dratavia\PCEAdmin",true);

		public peadcmainform()
		{
			InitializeComponent();

			// CreateSubKey returns the key already open for writing, so the SetValue below works
			// on both paths.
			if (rKey==null)
			{
				rKey= Registry.CurrentUser.CreateSubKey(@"Software\Dratavia\PCEAdmin");
			}
					
			rKey.SetValue("CUAEIPAddress","0.0.0.0");

			// The edit and submit buttons stay hidden until a connection finds the tables.
			// initDataField shows the association buttons, and PopulateKey or a click on a license
			// box shows Submit.
			newRecordButton.Hide();
			updateButton.Hide();
			clearButton.Hide();
			deleteButton.Hide();
			buttonSaveLicense.Hide();

			// endpointType stays disabled until initDataField runs after a connection that finds
			// the association table.
			endpointType.Enabled = false; 

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{			
			if( disposing ){
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(peadcmainform));
            this.cuaeServerIPAddress = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageDevAssoc = new System.Windows.Forms.TabPage();
            this.clearButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.updateButton = new System.Windows.Forms.Button();
            this.newRecordButton = new System.Windows.Forms.Button();
            this.ipAddressList = new System.Windows.Forms.ListBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.requiresPassword = new System.Windows.Forms.ComboBox();
            this.allowCameraControl = new System.Windows.Forms.ComboBox();
            this.endpointProtocol = new System.Windows.Forms.ComboBox();
            this.endpointType = new System.Windows.Forms.ComboBox();
            this.endpointPassword = new System.Windows.Forms.TextBox();
            this.associatedPhoneExtension = new System.Windows.Forms.TextBox();
            this.associatedPhoneIPAddress = new System.Windows.Forms.TextBox();
            this.numberOfCamera = new System.Windows.Forms.TextBox();
            this.endpointExtension = new System.Windows.Forms.TextBox();
            this.endpointIPAddress = new System.Windows.Forms.TextBox();
            this.tabPageLicesne = new System.Windows.Forms.TabPage();
            this.textBoxNum4 = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.textBoxNum3 = new System.Windows.Forms.TextBox();
            this.textBoxNum2 = new System.Windows.Forms.TextBox();
            this.textBoxNum1 = new System.Windows.Forms.TextBox();
            this.buttonSaveLicense = new System.Windows.Forms.Button();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxKey5 = new System.Windows.Forms.TextBox();
            this.textBoxKey4 = new System.Windows.Forms.TextBox();
            this.textBoxKey3 = new System.Windows.Forms.TextBox();
            this.textBoxKey2 = new System.Windows.Forms.TextBox();
            this.textBoxKey1 = new System.Windows.Forms.TextBox();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.label1 = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.connectButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPageDevAssoc.SuspendLayout();
            this.tabPageLicesne.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // cuaeServerIPAddress
            // 
            this.cuaeServerIPAddress.Location = new System.Drawing.Point(48, 48);
            this.cuaeServerIPAddress.Name = "cuaeServerIPAddress";
            this.cuaeServerIPAddress.Size = new System.Drawing.Size(192, 20);
            this.cuaeServerIPAddress.TabIndex = 0;
            this.cuaeServerIPAddress.Validating += new System.ComponentModel.CancelEventHandler(this.cuaeServerIPAddress_Validating);
            this.cuaeServerIPAddress.TextChanged += new System.EventHandler(this.cuaeServerIPAddress_TextChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageDevAssoc);
            this.tabControl1.Controls.Add(this.tabPageLicesne);
            this.tabControl1.Location = new System.Drawing.Point(0, 120);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(742, 428);
            this.tabControl1.TabIndex = 20;
            // 
            // tabPageDevAssoc
            // 
            this.tabPageDevAssoc.BackColor = System.Drawing.Color.Silver;
            this.tabPageDevAssoc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tabPageDevAssoc.Controls.Add(this.clearButton);
            this.tabPageDevAssoc.Controls.Add(this.deleteButton);
            this.tabPageDevAssoc.Controls.Add(this.updateButton);
            this.tabPageDevAssoc.Controls.Add(this.newRecordButton);
            this.tabPageDevAssoc.Controls.Add(this.ipAddressList);
            this.tabPageDevAssoc.Controls.Add(this.label12);
            this.tabPageDevAssoc.Controls.Add(this.label11);
            this.tabPageDevAssoc.Controls.Add(this.label10);
            this.tabPageDevAssoc.Controls.Add(this.label9);
            this.tabPageDevAssoc.Controls.Add(this.label8);
            this.tabPageDevAssoc.Controls.Add(this.label7);
            this.tabPageDevAssoc.Controls.Add(this.label6);
            this.tabPageDevAssoc.Controls.Add(this.label5);
            this.tabPageDevAssoc.Controls.Add(this.label4);
            this.tabPageDevAssoc.Controls.Add(this.label3);
            this.tabPageDevAssoc.Controls.Add(this.label2);
            this.tabPageDevAssoc.Controls.Add(this.requiresPassword);
            this.tabPageDevAssoc.Controls.Add(this.allowCameraControl);
            this.tabPageDevAssoc.Controls.Add(this.endpointProtocol);
            this.tabPageDevAssoc.Controls.Add(this.endpointType);
            this.tabPageDevAssoc.Controls.Add(this.endpointPassword);
            this.tabPageDevAssoc.Controls.Add(this.associatedPhoneExtension);
            this.tabPageDevAssoc.Controls.Add(this.associatedPhoneIPAddress);
            this.tabPageDevAssoc.Controls.Add(this.numberOfCamera);
            this.tabPageDevAssoc.Controls.Add(this.endpointExtension);
            this.tabPageDevAssoc.Controls.Add(this.endpointIPAddress);
            this.tabPageDevAssoc.Location = new System.Drawing.Point(4, 22);
            this.tabPageDevAssoc.Name = "tabPageDevAssoc";
            this.tabPageDevAssoc.Size = new System.Drawing.Size(734, 402);
            this.tabPageDevAssoc.TabIndex = 0;
            this.tabPageDevAssoc.Text = "Endpoint Association";
            // 
            // clearButton
            // 
            this.clearButton.BackColor = System.Drawing.Color.Gainsboro;
            this.clearButton.Location = new System.Drawing.Point(576, 344);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 19;
            this.clearButton.Text = "Clear Fields";
            this.clearButton.UseVisualStyleBackColor = false;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.BackColor = System.Drawing.Color.Gainsboro;
            this.deleteButton.Location = new System.Drawing.Point(576, 272);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(75, 23);
            this.deleteButton.TabIndex = 18;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = false;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // updateButton
            // 
            this.updateButton.BackColor = System.Drawing.Color.Gainsboro;
            this.updateButton.Location = new System.Drawing.Point(576, 240);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(75, 23);
            this.updateButton.TabIndex = 17;
            this.updateButton.Text = "Update";
            this.updateButton.UseVisualStyleBackColor = false;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // newRecordButton
            // 
            this.newRecordButton.BackColor = System.Drawing.Color.Gainsboro;
            this.newRecordButton.Location = new System.Drawing.Point(576, 208);
            this.newRecordButton.Name = "newRecordButton";
            this.newRecordButton.Size = new System.Drawing.Size(75, 23);
            this.newRecordButton.TabIndex = 16;
            this.newRecordButton.Text = "Add New";
            this.newRecordButton.UseVisualStyleBackColor = false;
            this.newRecordButton.Click += new System.EventHandler(this.newRecordButton_Click);
            // 
            // ipAddressList
            // 
            this.ipAddressList.Location = new System.Drawing.Point(376, 64);
            this.ipAddressList.Name = "ipAddressList";
            this.ipAddressList.Size = new System.Drawing.Size(160, 303);
            this.ipAddressList.TabIndex = 21;
            this.ipAddressList.SelectedIndexChanged += new System.EventHandler(this.ipAddressList_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(376, 40);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(176, 14);
            this.label12.TabIndex = 20;
            this.label12.Text = "Endpoint IP Address (extension)";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(72, 360);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(104, 14);
            this.label11.TabIndex = 19;
            this.label11.Text = "Password";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(72, 328);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(104, 14);
            this.label10.TabIndex = 18;
            this.label10.Text = "Requires Password";
            this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(24, 296);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(152, 14);
            this.label9.TabIndex = 17;
            this.label9.Text = "Associated Phone Extension";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(16, 264);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(160, 14);
            this.label8.TabIndex = 16;
            this.label8.Text = "Associated Phone IP Address";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(56, 232);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(120, 14);
            this.label7.TabIndex = 15;
            this.label7.Text = "Allow Camera Control";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(64, 200);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(112, 14);
            this.label6.TabIndex = 14;
            this.label6.Text = "Number of Cameras";
            this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(80, 168);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(96, 14);
            this.label5.TabIndex = 13;
            this.label5.Text = "Endpoint Protocol";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(72, 136);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 14);
            this.label4.TabIndex = 12;
            this.label4.Text = "Endpoint Extension";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(64, 104);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(112, 14);
            this.label3.TabIndex = 11;
            this.label3.Text = "Endpoint IP Address";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(96, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 14);
            this.label2.TabIndex = 10;
            this.label2.Text = "Endpoint Type";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // requiresPassword
            // 
            this.requiresPassword.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.requiresPassword.Enabled = false;
            this.requiresPassword.Items.AddRange(new object[] {
            "Yes",
            "No"});
            this.requiresPassword.Location = new System.Drawing.Point(184, 320);
            this.requiresPassword.Name = "requiresPassword";
            this.requiresPassword.Size = new System.Drawing.Size(121, 21);
            this.requiresPassword.TabIndex = 14;
            // 
            // allowCameraControl
            // 
            this.allowCameraControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.allowCameraControl.Enabled = false;
            this.allowCameraControl.Items.AddRange(new object[] {
            "Yes",
            "No"});
            this.allowCameraControl.Location = new System.Drawing.Point(184, 224);
            this.allowCameraControl.Name = "allowCameraControl";
            this.allowCameraControl.Size = new System.Drawing.Size(121, 21);
            this.allowCameraControl.TabIndex = 11;
            this.allowCameraControl.Validating += new System.ComponentModel.CancelEventHandler(this.allowCameraControl_Validating);
            // 
            // endpointProtocol
            // 
            this.endpointProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.endpointProtocol.Enabled = false;
            this.endpointProtocol.Items.AddRange(new object[] {
            "SCCP",
            "H.323"});
            this.endpointProtocol.Location = new System.Drawing.Point(184, 160);
            this.endpointProtocol.Name = "endpointProtocol";
            this.endpointProtocol.Size = new System.Drawing.Size(121, 21);
            this.endpointProtocol.TabIndex = 9;
            this.endpointProtocol.Validating += new System.ComponentModel.CancelEventHandler(this.endpointProtocol_Validating);
            // 
            // endpointType
            // 
            this.endpointType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.endpointType.Enabled = false;
            this.endpointType.Items.AddRange(new object[] {
            "VSX",
            "HDX"});
            this.endpointType.Location = new System.Drawing.Point(184, 64);
            this.endpointType.Name = "endpointType";
            this.endpointType.Size = new System.Drawing.Size(121, 21);
            this.endpointType.TabIndex = 6;
            // 
            // endpointPassword
            // 
            this.endpointPassword.Enabled = false;
            this.endpointPassword.Location = new System.Drawing.Point(184, 352);
            this.endpointPassword.Name = "endpointPassword";
            this.endpointPassword.PasswordChar = '*';
            this.endpointPassword.Size = new System.Drawing.Size(121, 20);
            this.endpointPassword.TabIndex = 15;
            // 
            // associatedPhoneExtension
            // 
            this.associatedPhoneExtension.Enabled = false;
            this.associatedPhoneExtension.Location = new System.Drawing.Point(184, 288);
            this.associatedPhoneExtension.Name = "associatedPhoneExtension";
            this.associatedPhoneExtension.Size = new System.Drawing.Size(121, 20);
            this.associatedPhoneExtension.TabIndex = 13;
            this.associatedPhoneExtension.Validating += new System.ComponentModel.CancelEventHandler(this.associatedPhoneExtension_Validating);
            // 
            // associatedPhoneIPAddress
            // 
            this.associatedPhoneIPAddress.Enabled = false;
            this.associatedPhoneIPAddress.Location = new System.Drawing.Point(184, 256);
            this.associatedPhoneIPAddress.Name = "associatedPhoneIPAddress";
            this.associatedPhoneIPAddress.Size = new System.Drawing.Size(121, 20);
            this.associatedPhoneIPAddress.TabIndex = 12;
            this.associatedPhoneIPAddress.Validating += new System.ComponentModel.CancelEventHandler(this.associatedPhoneIPAddress_Validating);
            // 
            // numberOfCamera
            // 
            this.numberOfCamera.Enabled = false;
            this.numberOfCamera.Location = new System.Drawing.Point(184, 192);
            this.numberOfCamera.Name = "numberOfCamera";
            this.numberOfCamera.Size = new System.Drawing.Size(121, 20);
            this.numberOfCamera.TabIndex = 10;
            // 
            // endpointExtension
            // 
            this.endpointExtension.Enabled = false;
            this.endpointExtension.Location = new System.Drawing.Point(184, 128);
            this.endpointExtension.Name = "endpointExtension";
            this.endpointExtension.Size = new System.Drawing.Size(121, 20);
            this.endpointExtension.TabIndex = 8;
            this.endpointExtension.Validating += new System.ComponentModel.CancelEventHandler(this.endpointExtension_Validating);
            // 
            // endpointIPAddress
            // 
            this.endpointIPAddress.Enabled = false;
            this.endpointIPAddress.Location = new System.Drawing.Point(184, 96);
            this.endpointIPAddress.Name = "endpointIPAddress";
            this.endpointIPAddress.Size = new System.Drawing.Size(121, 20);
            this.endpointIPAddress.TabIndex = 7;
            this.endpointIPAddress.Validating += new System.ComponentModel.CancelEventHandler(this.endpointIPAddress_Validating);
            // 
            // tabPageLicesne
            // 
            this.tabPageLicesne.BackColor = System.Drawing.Color.Gainsboro;
            this.tabPageLicesne.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tabPageLicesne.Controls.Add(this.textBoxNum4);
            this.tabPageLicesne.Controls.Add(this.label21);
            this.tabPageLicesne.Controls.Add(this.label20);
            this.tabPageLicesne.Controls.Add(this.label19);
            this.tabPageLicesne.Controls.Add(this.label18);
            this.tabPageLicesne.Controls.Add(this.label17);
            this.tabPageLicesne.Controls.Add(this.textBoxNum3);
            this.tabPageLicesne.Controls.Add(this.textBoxNum2);
            this.tabPageLicesne.Controls.Add(this.textBoxNum1);
            this.tabPageLicesne.Controls.Add(this.buttonSaveLicense);
            this.tabPageLicesne.Controls.Add(this.label16);
            this.tabPageLicesne.Controls.Add(this.label15);
            this.tabPageLicesne.Controls.Add(this.label14);
            this.tabPageLicesne.Controls.Add(this.label13);
            this.tabPageLicesne.Controls.Add(this.textBoxKey5);
            this.tabPageLicesne.Controls.Add(this.textBoxKey4);
            this.tabPageLicesne.Controls.Add(this.textBoxKey3);
            this.tabPageLicesne.Controls.Add(this.textBoxKey2);
            this.tabPageLicesne.Controls.Add(this.textBoxKey1);
            this.tabPageLicesne.Location = new System.Drawing.Point(4, 22);
            this.tabPageLicesne.Name = "tabPageLicesne";
            this.tabPageLicesne.Size = new System.Drawing.Size(734, 402);
            this.tabPageLicesne.TabIndex = 1;
            this.tabPageLicesne.Text = "License Key";
            // 
            // textBoxNum4
            // 
            this.textBoxNum4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxNum4.Enabled = false;
            this.textBoxNum4.Location = new System.Drawing.Point(488, 80);
            this.textBoxNum4.MaxLength = 4;
            this.textBoxNum4.Name = "textBoxNum4";
            this.textBoxNum4.Size = new System.Drawing.Size(64, 20);
            this.textBoxNum4.TabIndex = 24;
            // 
            // label21
            // 
            this.label21.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.Location = new System.Drawing.Point(464, 80);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(20, 20);
            this.label21.TabIndex = 29;
            this.label21.Text = "-";
            this.label21.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(48, 144);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(120, 23);
            this.label20.TabIndex = 17;
            this.label20.Text = "Activation Key Code";
            this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(48, 80);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(100, 23);
            this.label19.TabIndex = 16;
            this.label19.Text = "License Number";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label18
            // 
            this.label18.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new System.Drawing.Point(368, 80);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(20, 20);
            this.label18.TabIndex = 15;
            this.label18.Text = "-";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label17
            // 
            this.label17.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(272, 80);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(20, 20);
            this.label17.TabIndex = 14;
            this.label17.Text = "-";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // textBoxNum3
            // 
            this.textBoxNum3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxNum3.Enabled = false;
            this.textBoxNum3.Location = new System.Drawing.Point(392, 80);
            this.textBoxNum3.MaxLength = 4;
            this.textBoxNum3.Name = "textBoxNum3";
            this.textBoxNum3.Size = new System.Drawing.Size(64, 20);
            this.textBoxNum3.TabIndex = 23;
            // 
            // textBoxNum2
            // 
            this.textBoxNum2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxNum2.Enabled = false;
            this.textBoxNum2.Location = new System.Drawing.Point(296, 80);
            this.textBoxNum2.MaxLength = 4;
            this.textBoxNum2.Name = "textBoxNum2";
            this.textBoxNum2.Size = new System.Drawing.Size(64, 20);
            this.textBoxNum2.TabIndex = 22;
            // 
            // textBoxNum1
            // 
            this.textBoxNum1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxNum1.Enabled = false;
            this.textBoxNum1.Location = new System.Drawing.Point(200, 80);
            this.textBoxNum1.MaxLength = 5;
            this.textBoxNum1.Name = "textBoxNum1";
            this.textBoxNum1.Size = new System.Drawing.Size(64, 20);
            this.textBoxNum1.TabIndex = 21;
            this.textBoxNum1.Click += new System.EventHandler(this.textBoxNum1_Click);
            // 
            // buttonSaveLicense
            // 
            this.buttonSaveLicense.Location = new System.Drawing.Point(576, 224);
            this.buttonSaveLicense.Name = "buttonSaveLicense";
            this.buttonSaveLicense.Size = new System.Drawing.Size(75, 23);
            this.buttonSaveLicense.TabIndex = 9;
            this.buttonSaveLicense.Text = "Submit";
            this.buttonSaveLicense.Click += new System.EventHandler(this.buttonSaveLicense_Click);
            // 
            // label16
            // 
            this.label16.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point(560, 144);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(20, 20);
            this.label16.TabIndex = 8;
            this.label16.Text = "-";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label15
            // 
            this.label15.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(464, 144);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(20, 20);
            this.label15.TabIndex = 7;
            this.label15.Text = "-";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label14
            // 
            this.label14.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(368, 144);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(20, 20);
            this.label14.TabIndex = 6;
            this.label14.Text = "-";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Arial Black", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(272, 144);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(20, 20);
            this.label13.TabIndex = 5;
            this.label13.Text = "-";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // textBoxKey5
            // 
            this.textBoxKey5.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxKey5.Enabled = false;
            this.textBoxKey5.Location = new System.Drawing.Point(584, 144);
            this.textBoxKey5.MaxLength = 4;
            this.textBoxKey5.Name = "textBoxKey5";
            this.textBoxKey5.Size = new System.Drawing.Size(64, 20);
            this.textBoxKey5.TabIndex = 29;
            // 
            // textBoxKey4
            // 
            this.textBoxKey4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxKey4.Enabled = false;
            this.textBoxKey4.Location = new System.Drawing.Point(488, 144);
            this.textBoxKey4.MaxLength = 4;
            this.textBoxKey4.Name = "textBoxKey4";
            this.textBoxKey4.Size = new System.Drawing.Size(64, 20);
            this.textBoxKey4.TabIndex = 28;
            // 
            // textBoxKey3
            // 
            this.textBoxKey3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxKey3.Enabled = false;
            this.textBoxKey3.Location = new System.Drawing.Point(392, 144);
            this.textBoxKey3.MaxLength = 4;
            this.textBoxKey3.Name = "textBoxKey3";
            this.textBoxKey3.Size = new System.Drawing.Size(64, 20);
            this.textBoxKey3.TabIndex = 27;
            // 
            // textBoxKey2
            // 
            this.textBoxKey2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxKey2.Enabled = false;
            this.textBoxKey2.Location = new System.Drawing.Point(296, 144);
            this.textBoxKey2.MaxLength = 4;
            this.textBoxKey2.Name = "textBoxKey2";
            this.textBoxKey2.Size = new System.Drawing.Size(64, 20);
            this.textBoxKey2.TabIndex = 26;
            // 
            // textBoxKey1
            // 
            this.textBoxKey1.AccessibleDescription = "upper case and numerical";
            this.textBoxKey1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxKey1.Enabled = false;
            this.textBoxKey1.Location = new System.Drawing.Point(200, 144);
            this.textBoxKey1.MaxLength = 4;
            this.textBoxKey1.Name = "textBoxKey1";
            this.textBoxKey1.Size = new System.Drawing.Size(64, 20);
            this.textBoxKey1.TabIndex = 25;
            this.textBoxKey1.Click += new System.EventHandler(this.textBoxKey1_Click);
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 548);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(742, 30);
            this.statusBar1.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(48, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "CUAE Server IP Address";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 548);
            this.splitter1.TabIndex = 7;
            this.splitter1.TabStop = false;
            // 
            // connectButton
            // 
            this.connectButton.BackColor = System.Drawing.Color.Gainsboro;
            this.connectButton.Location = new System.Drawing.Point(360, 40);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(80, 23);
            this.connectButton.TabIndex = 1;
            this.connectButton.Text = "Connect";
            this.connectButton.UseVisualStyleBackColor = false;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // exitButton
            // 
            this.exitButton.BackColor = System.Drawing.Color.Gainsboro;
            this.exitButton.CausesValidation = false;
            this.exitButton.Location = new System.Drawing.Point(360, 80);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(80, 23);
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "Exit";
            this.exitButton.UseVisualStyleBackColor = false;
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // peadcmainform
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Silver;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(742, 578);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.cuaeServerIPAddress);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "peadcmainform";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dratavia CUAE Endpoint Administrator";
            this.tabControl1.ResumeLayout(false);
            this.tabPageDevAssoc.ResumeLayout(false);
            this.tabPageDevAssoc.PerformLayout();
            this.tabPageLicesne.ResumeLayout(false);
            this.tabPageLicesne.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		
		//--------------------------//
		//	Entry point of the class		//
		//--------------------------//
		[STAThread]
		static void Main() 
		{
			// Windows Forms needs the single-threaded apartment that STAThread on Main sets.
			Application.Run( new peadcmainform() );
		}

		/// <summary>
		/// Shared by the Exit button. Closing the form ends the Application.Run loop started in
		/// Main.
		/// </summary>
		public void exitProgram()
		{
			// Close on a connection that was never opened does nothing, so Exit also works before
			// Connect.
			conn.Close();
			this.Close();
		}

		private void exitButton_Click(object sender, System.EventArgs e)
		{
			exitProgram();
		}

		private void connectButton_Click(object sender, System.EventArgs e)
		{
			// Clearing first removes values and error icons left from an earlier selection.
			ClearFields();
			
			// The address is stored before it is validated, so a rejected address is written as
			// well.
			rKey.SetValue("CUAEIPAddress",this.cuaeServerIPAddress.Text);
			
			// On failure open_database has already shown its own message. Nothing more happens
			// here, and Connect stays enabled for another try.
			if (this.open_database())
			{
				// The connection object is reused, and opening it again while it is open throws,
				// so Connect stays disabled after a success.
				connectButton.Enabled = false;
				// Association rows load first and then the license key. Each load checks its own
				// table and reports a missing table separately, so a half-installed schema can
				// produce two messages.
				retrieve_query();
				retrieveLicenseKey();
			}
		}

		/// <summary>
		/// Reads SHOW TABLES row by row on the shared connection and stops at the first name that
		/// matches. Both table loads call it before their SELECT.
		/// </summary>
		private bool isTableExist(string tableName)
		{
			bool flag=false;
			string dbTable=null;
			string mySQLString;
			
			mySQLString="SHOW TABLES FROM dratavia";
			
			// Declared outside the try so the finally block can still close it when ExecuteReader
			// or Read throws.
			MySqlDataReader reader = null;
			
			try
			{
				MySqlCommand showTableCommand = new MySqlCommand(mySQLString, this.conn);
				reader = showTableCommand.ExecuteReader();
				while (reader.Read())
				{
					dbTable = reader.GetString(0);
					// Table names must match exactly, case included. A query error is shown and
					// then reported as a missing table.
					if (dbTable.Equals(tableName))
					{
						flag=true;
						break;
					}						
				}
			}
			catch (MySqlException ex)
			{
				System.Console.WriteLine (ex.Message);
				MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				// Connector/NET allows one open reader per connection, and an open reader would
				// make the Fill that follows fail.
				if (reader != null)
					reader.Close();
			}
			return flag;
		}

		/// <summary>
		/// Editing is enabled only after the device association table has been found.
		/// </summary>
		private void initDataField()
		{
			// Enabling only goes one way: nothing in the form disables these controls again after
			// a successful connection.
			this.newRecordButton.Show();
			this.updateButton.Show();
			this.clearButton.Show();
			this.deleteButton.Show();
			endpointType.Enabled = true; 
			endpointIPAddress.Enabled = true;
			endpointExtension.Enabled = true;
			endpointProtocol.Enabled = true;
			numberOfCamera.Enabled = true;
			allowCameraControl.Enabled = true;
			associatedPhoneIPAddress.Enabled = true;
			associatedPhoneExtension.Enabled = true;
			requiresPassword.Enabled = true;
			endpointPassword.Enabled = true;
		}

		//--------------------------//
		//	retrive_query()					//
		//--------------------------//
		private void retrieve_query()
		{
			// Called after Connect and after each add, update or delete, so the list always shows
			// a fresh read of the table rather than the locally edited rows.
			string mySQLString;
			mySQLString="SELECT * from " + deviceAssocTable;

			try
			{
				// initDataField runs before the fill. A SELECT that throws still leaves the
				// editing controls enabled, and the list is not refreshed.
				if (isTableExist(deviceAssocTable))
				{
					initDataField();
					// A new data set on each call drops the rows from any earlier fill.
					drataviaDataSet = new DataSet("dratavia");
					adapter.SelectCommand = new MySqlCommand (mySQLString, conn);
					adapter.Fill (drataviaDataSet, this.deviceAssocTable);
					PopulateLB();
				}
				else
				{
					string msgboxContent = "Your database is out of date. \n"
						+"Please verify you have properly installed the Dratavia CUAE Video Endpoint API Provider \n" 
						+"and performed the “Invoke Extension” command via the CUAE Management Console.";
					MessageBox.Show(msgboxContent, msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				Application.DoEvents();
			}
			catch(MySqlException ex)
			{
				System.Console.WriteLine (ex.Message);
				MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
			//-----------------------------------//
			//	Populate the listbox					//
			//-----------------------------------//
			private void PopulateLB()
			{
				// drataviaDataSet is null until the first successful retrieve_query. In that case
				// the list is left as it is.
				if ( drataviaDataSet != null )
				{
					// deviceTable is re-pointed after every fill. A reference kept to the old
					// table would see stale rows.
					deviceTable = drataviaDataSet.Tables[this.deviceAssocTable];

					ipAddressList.Items.Clear();
					foreach ( DataRow dr in this.deviceTable.Rows )
					{
						this.ipAddressList.Items.Add(dr["endpoint_ip_address"] + " (" + dr["endpoint_extension"] + ")");
					}
				}
			}

			/// <summary>
			/// Copies every column of the selected row into the edit controls and overwrites
			/// anything typed but not yet saved.
			/// </summary>
			private void ipAddressList_SelectedIndexChanged(object sender, System.EventArgs e)
			{
				// The reload's Items.Clear leaves no item selected.
				if (ipAddressList.SelectedIndex == -1)
					return;
				// List items are added in deviceTable row order, so the list index is the row
				// index. Update and delete rely on the same mapping.
				this.targetRow = deviceTable.Rows[ipAddressList.SelectedIndex];
				// The UPDATE and DELETE statements match on devassociationId, so both act on the
				// endpoint last picked here.
				this.devassociationId 				= int.Parse(this.targetRow["devassociation_id"].ToString());
				this.endpointType.Text            	= this.targetRow["endpoint_type"].ToString();
				this.endpointIPAddress.Text       	= this.targetRow["endpoint_ip_address"].ToString();
				this.endpointExtension.Text       	= this.targetRow["endpoint_extension"].ToString();
				
				// The database stores "skinny" for SCCP, and any other stored value is shown as
				// H.323.
				if (this.targetRow["endpoint_protocol"].ToString().Trim().Equals("skinny"))
					this.endpointProtocol.Text  	= "SCCP";
				else
					this.endpointProtocol.Text  	= "H.323";

				// The camera count, yes/no choices and password come back as the raw stored text.
				// The password box masks the stored value with '*' but holds it in full.
				this.numberOfCamera.Text          	= this.targetRow["endpoint_cameras"].ToString();
				this.allowCameraControl.Text      	= this.targetRow["allow_camera_control"].ToString();
				this.associatedPhoneIPAddress.Text	= this.targetRow["associated_phone_ip_address"].ToString();
				this.associatedPhoneExtension.Text	= this.targetRow["associated_phone_extension"].ToString();
				this.requiresPassword.Text        	= this.targetRow["requires_password"].ToString();
				this.endpointPassword.Text        	= this.targetRow["password"].ToString();				
				Application.DoEvents();
			}


			//-----------------------------------//
			//	CleanFields 			//
			//-----------------------------------//
			private void ClearFields()
			{
				// Empties the fields and removes all error icons. The list selection and
				// devassociationId are left alone, so Update after a clear still targets the last
				// chosen row.
				this.endpointType.Text            = "";
				this.endpointIPAddress.Text       = "";
				this.endpointExtension.Text       = "";
				this.endpointProtocol.Text        = "";
				this.numberOfCamera.Text          = "";
				this.allowCameraControl.Text      = "";
				this.associatedPhoneIPAddress.Text= "";
				this.associatedPhoneExtension.Text= "";
				this.requiresPassword.Text        = "";
				this.endpointPassword.Text        = "";	
				this.errorProvider1.Clear();
			}


		//-----------------------------------//
		//	open_database()					//
		//-----------------------------------//

		private bool open_database()
		{
			// Returns true only when the connection opened. Empty and malformed addresses are
			// rejected before any network attempt, and each kind of failure shows its own message.
			bool rc=false;

			// The address is not trimmed here, so leading or trailing spaces make it fail
			// validation.
			ipAddress=cuaeServerIPAddress.Text;
			
			if (ipAddress.Length==0)
			{
				MessageBox.Show("IP address is required!", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);		
				rc=false;
			}
			else
			{
				if (ipAddress.Length != 0 && !IsValidIPAddress(ipAddress))
				{
					MessageBox.Show("The IP address you entered is invalid!", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);		
					rc=false;
				}
				else
				{
					// Of the connection string's server, user, password and database parts, only
					// the server comes from the user.
					string mySQLConnectString = "server=" + ipAddress + "; uid=dratavia;pwd=dratavia;database=dratavia;";
					try
					{
						conn.ConnectionString = mySQLConnectString;
						conn.Open();
						// Nothing in the form closes the connection before exit, so this flag is
						// never reset.
						dbconneted=true;
						rc=true;
					}
					catch (System.Net.Sockets.SocketException ex)
					{
						// A socket failure is written to the console with its error code, and the
						// user sees only a plain connection message.
						System.Console.WriteLine (ex.Message + "\n" + ex.ErrorCode);
						MessageBox.Show("Unable to Connect to Server", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					catch(MySqlException ex)
					{
						rc = false;
						System.Console.WriteLine ("Connection error: MySQL code: " + ex.Number + " " + ex.Message);
						switch(ex.Number)
						{
							// A zero number carries no server error code, so only a generic
							// message is shown.
							case 0:
								MessageBox.Show("Connection error:  Contact administrator", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
								break;
							// MySQL 1044 means this user was denied access to the database. 1045
							// means the user name or password was rejected.
							case 1044:
								MessageBox.Show("Dratavia schema does not exit in the database.\nPlease exit this application and verify you have properly installed the Dratavia CUAE Video Endpoint API Provider \nand performed the “Invoke Extension” command via the CUAE Management Console.", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
								break;
							case 1045:
								MessageBox.Show("Invalid username/password, please try again", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
								break;
							// Any other code is shown as "Unknown Error: " followed by the number.
							default:
								MessageBox.Show("Unknown Error: " + ex.Number, msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
								break;
						}
					}
				}
			}
			return rc;
		}


		//--------------- Handling of Devices Association Tab ----------------

		//-----------------------------------//
		//	Check new record before submitting
		//-----------------------------------//
		private bool newRecordValidated()
		{
			// Checks only that fields are filled in and that the address is not a duplicate.
			// Format checks live in the Validating handlers, which only show icons.
			bool rc = true;

			// Type, number of cameras, requires-password and password may be left empty. Both
			// checks always run, so a missing field and a duplicate can give two messages.
			if (endpointIPAddress.Text.Length == 0 ||
				endpointExtension.Text.Length == 0 ||
				endpointProtocol.Text.Length  == 0 ||
				allowCameraControl.Text.Length== 0 ||
				associatedPhoneIPAddress.Text.Length== 0 ||
				associatedPhoneExtension.Text.Length== 0)
			{
				MessageBox.Show("Please enter required device association information!", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				rc = false;
			}

			// The duplicate test reads the cached rows, not the database, so it sees the table as
			// of the last reload.
			if (endpointIPAddress.Text.Length!=0 && duplicateEndpoint(endpointIPAddress.Text.Trim()))
			{
				MessageBox.Show("This endpoint already exists in the database!", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				rc = false;
			}

			return rc;
		}
		//-----------------------------------//
		//	Submit                		//
		//-----------------------------------//
		private void newRecordButton_Click(object sender, System.EventArgs e)
		{
			if (newRecordValidated())
			{
				// No is the default button, so pressing Enter on this dialog does not add the
				// record.
				DialogResult dlgResult=MessageBox.Show("A new record will be added to database! Press Yes to submit.", msgboxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				if (dlgResult==DialogResult.Yes)
				{
					// The new row comes from the current deviceTable, so a fill must already have
					// happened. The form shows Add New only after that.
					DataRow dr = deviceTable.NewRow();

					dr["endpoint_type"] 					= endpointType.Text;
					dr["endpoint_ip_address"] 				= endpointIPAddress.Text;
					dr["endpoint_extension"] 				= endpointExtension.Text;
					dr["endpoint_protocol"] 				= endpointProtocol.Text;
					dr["endpoint_cameras"] 					= numberOfCamera.Text;
					dr["allow_camera_control"] 				= allowCameraControl.Text;
					dr["associated_phone_ip_address"]		= associatedPhoneIPAddress.Text;
					dr["associated_phone_extension"] 		= associatedPhoneExtension.Text;
					dr["requires_password"] 				= requiresPassword.Text;
					// An empty password is kept in the local row as "none".
					if (endpointPassword.Text.Length < 1)
						dr["password"] 						= "none";
					else
						dr["password"] 						= endpointPassword.Text;
		
					deviceTable.Rows.Add(dr);	

					// The database holds "skinny" or "h323" rather than the combo box text, so the
					// protocol is mapped before the insert.
					string protocol = null;
					if (endpointProtocol.Text.Equals("SCCP"))
					  protocol = "skinny";
					else
					  protocol = "h323";

					try
					{
						string mySQLString="INSERT INTO " + deviceAssocTable + 
							" (endpoint_type, endpoint_ip_address, endpoint_extension, endpoint_protocol, " +
							" endpoint_cameras, allow_camera_control, associated_phone_ip_address, " +
							" associated_phone_extension, requires_password, password) values(" +
							"@endpoint_type, @endpoint_ip_address, @endpoint_extension, @endpoint_protocol, " +
							"@endpoint_cameras, @allow_camera_control, @associated_phone_ip_address, " +
							"@associated_phone_extension, @requires_password, @password)";

						// The parameters take the text box values directly, not the new row's
						// columns. The added row only makes Update run this INSERT once.
						adapter.InsertCommand = new MySqlCommand(mySQLString, conn);
						adapter.InsertCommand.Parameters.AddWithValue("@endpoint_type", endpointType.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@endpoint_ip_address", endpointIPAddress.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@endpoint_extension", endpointExtension.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@endpoint_protocol", protocol);
						adapter.InsertCommand.Parameters.AddWithValue("@endpoint_cameras", numberOfCamera.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@allow_camera_control", allowCameraControl.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@associated_phone_ip_address", associatedPhoneIPAddress.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@associated_phone_extension", associatedPhoneExtension.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@requires_password", requiresPassword.Text);
						adapter.InsertCommand.Parameters.AddWithValue("@password", endpointPassword.Text);
						// On success the adapter accepts the added row. The following reload then
						// builds a new data set from the database.
						adapter.Update(deviceTable);
						Application.DoEvents();
						// The reload replaces the local row, which still holds the combo box text
						// "SCCP" or "H.323" instead of the stored protocol value.
						retrieve_query();
						PopulateLB();
												
					}
					catch (MySqlException ex)
					{
						// Removes the row added above so the table again matches the list.
						deviceTable.RejectChanges();
						// The message shows the server's text for the failed insert. The list is
						// not reloaded on this path.
						MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}


			}
		}
		/// <summary>
		/// Scans the cached rows one by one and returns true at the first equal address. An empty
		/// table gives false.
		/// </summary>
		private bool duplicateEndpoint(string addIPAddress)
		{
			bool rc = false;
			// drataviaDataSet holds only the device association table, so index 0 is the same
			// table as deviceTable.
			DataTable table = drataviaDataSet.Tables[0];
			foreach(DataRow row in table.Rows)
			{
				// This is an exact, case-sensitive text comparison. The entry is trimmed by the
				// caller, but stored values are not.
				if (row["endpoint_ip_address"].ToString() == addIPAddress )
				{
					rc = true;
					break;
				}
			}
			return rc;
		}

		//-------------------------------------//
		//	Update						//
		//-------------------------------------//
		private void updateButton_Click(object sender, System.EventArgs e)
		{
			Application.DoEvents();
			
			// An endpoint must be selected in the list. The fields may have been edited freely
			// since that selection was made.
			if (ipAddressList.SelectedItem==null)
			{
				MessageBox.Show("Please select an endpoint to update.", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else
			{					        
				// Writes into the row at the list index. The SQL below matches on devassociationId
				// from the selection, not on this row's column.
				deviceTable.Rows[ipAddressList.SelectedIndex]["endpoint_type"]			    = endpointType.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["endpoint_ip_address"]	    = endpointIPAddress.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["endpoint_extension"]			= endpointExtension.Text;
				// The local row gets the combo text, "SCCP" or "H.323", while the database gets
				// "skinny" or "h323". The reload after a successful update replaces the local
				// value.
				deviceTable.Rows[ipAddressList.SelectedIndex]["endpoint_protocol"]			= endpointProtocol.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["endpoint_cameras"]			= numberOfCamera.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["allow_camera_control"]		= allowCameraControl.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["associated_phone_ip_address"]= associatedPhoneIPAddress.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["associated_phone_extension"]	= associatedPhoneExtension.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["requires_password"]			= requiresPassword.Text;
				deviceTable.Rows[ipAddressList.SelectedIndex]["password"]		            = endpointPassword.Text;

				// GetChanges returns only rows modified since the last AcceptChanges. After a
				// selection that is the row edited above.
				DataTable changedTable = deviceTable.GetChanges(DataRowState.Modified);
				bool okayFlag=true;
				if (changedTable.HasErrors)
				{
					okayFlag = false;
					string err = "Error in row with endpoint_protocol ";
					DataRow[] errRows = changedTable.GetErrors();
					foreach (DataRow row in errRows)
					{
						err += row["devassociation_id"];
					}
					MessageBox.Show("Table has errors: " + err+"\r\nokayflag = "+okayFlag.ToString());
				}
				{
				
					// Any text other than "SCCP" maps to "h323", and that includes an empty box.
					string protocol = null;
					if (endpointProtocol.Text.Equals("SCCP"))
						protocol = "skinny";
					else
						protocol = "h323";
				

					if (okayFlag == true)
					{
						try
						{
							//Update MySql database
							string mySQLString="UPDATE " + deviceAssocTable + 
								" SET endpoint_type = @endpoint_type" + 
								", endpoint_ip_address = @endpoint_ip_address" + 
								", endpoint_extension = @endpoint_extension" +
								", endpoint_protocol = @endpoint_protocol" + 
								", endpoint_cameras = @endpoint_cameras" +
								", allow_camera_control = @allow_camera_control" +
								", associated_phone_ip_address = @associated_phone_ip_address" +
								", associated_phone_extension = @associated_phone_extension" +
								", requires_password = @requires_password" +
								", password = @password" +
								" WHERE devassociation_id = '" + devassociationId.ToString() + "';";
							// The id is written into the text and quoted. For example,
							// devassociationId 12 gives WHERE devassociation_id = '12'; and the
							// SET values travel as parameters.
							adapter.UpdateCommand=new MySqlCommand(mySQLString, conn);
							adapter.UpdateCommand.Parameters.AddWithValue("@endpoint_type", endpointType.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@endpoint_ip_address", endpointIPAddress.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@endpoint_extension", endpointExtension.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@endpoint_protocol", protocol);
							adapter.UpdateCommand.Parameters.AddWithValue("@endpoint_cameras", numberOfCamera.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@allow_camera_control", allowCameraControl.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@associated_phone_ip_address", associatedPhoneIPAddress.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@associated_phone_extension", associatedPhoneExtension.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@requires_password", requiresPassword.Text);
							adapter.UpdateCommand.Parameters.AddWithValue("@password", endpointPassword.Text);
							// Every modified row in changedTable runs this same statement with the
							// same parameter values.
							adapter.Update(changedTable);
							// Marks the cached rows unchanged so the next GetChanges starts empty.
							// retrieve_query then loads a fresh data set.
							drataviaDataSet.AcceptChanges();
							// Only the association field icons are cleared. The icon on the server
							// address box stays.
							clearErrMark();
							retrieve_query();
							Application.DoEvents();
						}
						catch (MySqlException ex)
						{
							MessageBox.Show("Unable to change record for selected endpoint. " + ex.Message, msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					else
						this.deviceTable.RejectChanges();
				}
			}
		}
	
		//-----------------------------------//
		//	Delete        					//
		//-----------------------------------//
		private void deleteButton_Click(object sender, System.EventArgs e)
		{
			if (ipAddressList.SelectedItem==null)
			{
				MessageBox.Show("Please select an endpoint to delete.", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else
			{
				// Unlike Add New, Yes is the default button here, so pressing Enter confirms the
				// delete.
				DialogResult dlgResult=MessageBox.Show("The selected endpoint will be deleted. Press Yes to comfirm.", msgboxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (dlgResult==DialogResult.Yes)
				{
					// Delete only marks the row as Deleted. Update then runs the DELETE for it,
					// and the row leaves the table at AcceptChanges.
					this.targetRow = deviceTable.Rows[ipAddressList.SelectedIndex];
					targetRow.Delete();
					
					try
					{
						string mySQLString="DELETE FROM " + this.deviceAssocTable +
							" WHERE devassociation_id = '" + devassociationId + "';";

						// This DELETE has no parameters. For example, devassociationId 7 gives
						// WHERE devassociation_id = '7';
						adapter.DeleteCommand=new MySqlCommand(mySQLString, conn);
						adapter.Update(deviceTable);
						// AcceptChanges removes the deleted row from the table, and Clear then
						// empties the old table before retrieve_query replaces the data set.
						deviceTable.AcceptChanges();
						deviceTable.Clear();
						retrieve_query();
						Application.DoEvents();
					}
					catch (MySqlException ex)
					{
						// Brings back the deleted row so the list index still lines up with the
						// table.
						deviceTable.RejectChanges();
						MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
			}
		}
		//-----------------------------------//
		//	Clear        					//
		//-----------------------------------//
		private void clearButton_Click(object sender, System.EventArgs e)
		{
			// Leaves the form ready for Add New. The four combo boxes get defaults and the text
			// fields stay empty.
			ClearFields();
			//Initialize to default
			endpointType.Text = "VSX";
			// These are the defaults for a new entry: VSX, SCCP, camera control allowed, no
			// password.
			endpointProtocol.Text = "SCCP";
			allowCameraControl.Text = "Yes";
			requiresPassword.Text = "No";
			Application.DoEvents();

		}

		//---------------------- Handling of the License Key Tab ---------------
		//
		//-------------------------------- //
		//	Save Key                  //
		//-------------------------------- //
		
		private void buttonSaveLicense_Click(object sender, System.EventArgs e)
		{
			// The number is checked before the key, so one click shows at most one error message,
			// and nothing is saved unless both pass.
			string licenseKey="";
			string licenseNumber="";
			string number="";
			string keyFromBox="";

			// The parts are joined without dashes for validation, and dashes are added only for
			// storage. For example "X1234"+"ABCD"+"EFGH"+"IJKL" is checked as "X1234ABCDEFGHIJKL"
			// and stored as "X1234-ABCD-EFGH-IJKL".
			number=this.textBoxNum1.Text+this.textBoxNum2.Text+this.textBoxNum3.Text+this.textBoxNum4.Text;
			if (this.ValidateLicenseNumber(number))
			{
				licenseNumber =  this.textBoxNum1.Text + "-"+ this.textBoxNum2.Text + "-"+ this.textBoxNum3.Text + "-"+ this.textBoxNum4.Text;
				keyFromBox = this.textBoxKey1.Text + this.textBoxKey2.Text + this.textBoxKey3.Text + this.textBoxKey4.Text + this.textBoxKey5.Text;
				if (ValidateLicenseKey(keyFromBox))
				{
					licenseKey = this.textBoxKey1.Text + "-"+ this.textBoxKey2.Text + "-"+ this.textBoxKey3.Text + "-"+ this.textBoxKey4.Text + "-" + this.textBoxKey5.Text;
					// keyNotFound chooses between insert and update. It is cleared after the
					// insert so later saves update the row just added.
					if (this.keyNotFound)
					{
						DoAddKey(licenseKey, licenseNumber);
						this.keyNotFound=false;
					}
					else
					{
						DoUpdateKey(licenseKey, licenseNumber);
					}
				}
				else
				{
					MessageBox.Show("Please enter a valid Key!", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				MessageBox.Show("Please enter a valid License Number!", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Adds the row to dt and lets the adapter insert it, with the key and number passed as
		/// parameters. dt must already be set by PopulateKey, which retrieveLicenseKey runs after
		/// it finds the table.
		/// </summary>
		private void DoAddKey(string key, string number)
		{
			//Insert a new license key
			string mySQLString="INSERT INTO " + productKeyTable + "(licensekey, licensenumber) values(@licensekey, @licensenumber)";

			try
			{
				DataRow dr = dt.NewRow();

				dr["licensekey"] 					= key;
				dr["licensenumber"] 				= number;
		
				dt.Rows.Add(dr);	

				adapter.InsertCommand=new MySqlCommand(mySQLString, conn);
				adapter.InsertCommand.Parameters.AddWithValue("@licensekey", key);
				adapter.InsertCommand.Parameters.AddWithValue("@licensenumber", number);
				adapter.Update(dt);
				dt.AcceptChanges();

				Application.DoEvents();
				// Fill adds rows to the existing table, so the table is emptied before the reload
				// to keep a single copy of the stored row.
				dt.Clear();
				this.retrieveLicenseKey();
					
			}
			catch (MySqlException ex)
			{
				// Drops the added row so dt again matches the stored table.
				dt.RejectChanges();
				MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Edits row 0 of the cached product key table and sends an UPDATE whose WHERE clause uses
		/// key_id, which PopulateKey read from that same row.
		/// </summary>
		private void DoUpdateKey(string key, string number)
		{
			try
			{
				// Tables[0] is the product key table, the only table key_dataset is ever filled
				// with.
				DataTable table=key_dataset.Tables[0];
				// Only the first product key row is edited, the same row PopulateKey displayed.
				table.Rows[0]["licensekey"]=key;
				table.Rows[0]["licensenumber"]=number;
				DataTable changedTable = table.GetChanges(DataRowState.Modified);
				
				string mySQLString="UPDATE " + productKeyTable + 
					" SET licensekey = @licensekey" +
					", licensenumber = @licensenumber" +
					" WHERE keyid = '" + key_id.ToString() + "';";
				adapter.UpdateCommand=new MySqlCommand(mySQLString, conn);
				adapter.UpdateCommand.Parameters.AddWithValue("@licensekey", key);
				adapter.UpdateCommand.Parameters.AddWithValue("@licensenumber", number);
				// changedTable is a copy that holds only the modified row. Updating the copy
				// leaves the rows in table marked Modified until the AcceptChanges below.
				adapter.Update(changedTable);
				Application.DoEvents();
				table.AcceptChanges();
				// The reload runs PopulateKey again, which makes the license boxes read-only again
				// after the save.
				this.retrieveLicenseKey();
			}
			catch (MySqlException ex)
			{
				// Unlike DoAddKey, the rollback covers the whole data set rather than one table.
				key_dataset.RejectChanges();
				MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Follows the same steps as retrieve_query for the product key table: check that the table
		/// exists, fill key_dataset, then let PopulateKey enable and fill the boxes. A missing
		/// table leaves the license boxes disabled and keyTableExist false.
		/// </summary>
		private void retrieveLicenseKey()
		{
			string mySQLString="SELECT * from " + productKeyTable;

			try
			{
				if (isTableExist(productKeyTable))
				{
					this.keyTableExist=true;
					adapter.SelectCommand = new MySqlCommand (mySQLString, conn);
					adapter.Fill (this.key_dataset, this.productKeyTable);
					PopulateKey();
				}
				else
				{
					string msgboxContent = "Your database is out of date. \n"
						+"Please verify you have properly installed the Dratavia CUAE Video Endpoint API Provider \n"
						+"and performed the “Invoke Extension” command via the CUAE Management Console.";
					MessageBox.Show(msgboxContent, msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				Application.DoEvents();
			}
			catch(MySqlException ex)
			{
				MessageBox.Show(ex.Message, msgboxErrTitle, MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Enables the license boxes. It then either records that no key is stored, or loads row 0
		/// into the boxes as read-only and records its keyid.
		/// </summary>
		private void PopulateKey()
		{
			this.textBoxNum1.Enabled = true;
			this.textBoxNum2.Enabled = true;
			this.textBoxNum3.Enabled = true;
			this.textBoxNum4.Enabled = true;
			this.textBoxKey1.Enabled = true;
			this.textBoxKey2.Enabled = true;
			this.textBoxKey3.Enabled = true;
			this.textBoxKey4.Enabled = true;
			this.textBoxKey5.Enabled = true;

			dt = key_dataset.Tables[0];

			int count = dt.Rows.Count;

			// With no stored row the boxes stay writable and Submit is shown, so the first save
			// goes through DoAddKey. Only the first row is ever read.
			if (count == 0)
			{
				this.keyNotFound=true;
				this.buttonSaveLicense.Show();
				return;
			}

			// An existing license is shown read-only. Clicking the first box of a group asks
			// before unlocking that group.
			this.textBoxNum1.ReadOnly = true;
			this.textBoxNum2.ReadOnly = true;
			this.textBoxNum3.ReadOnly = true;
			this.textBoxNum4.ReadOnly = true;
			this.textBoxKey1.ReadOnly = true;
			this.textBoxKey2.ReadOnly = true;
			this.textBoxKey3.ReadOnly = true;
			this.textBoxKey4.ReadOnly = true;
			this.textBoxKey5.ReadOnly = true;

			// Split returns new arrays that replace these, so the sizes given here do not limit
			// the number of parts.
			string[] parseLicenseNum = new string[4];
			string[] parseLicenseKey = new string[5];
			char[] delimiter;

			delimiter = new char[1];
			delimiter[0] = '-';

			DataRow dr = dt.Rows[0];

			// A stored number with its three dashes is 17 + 3 = 20 characters, and one of 14 or
			// fewer is not shown. The split parts are indexed directly, so the value is expected
			// in the dashed form buttonSaveLicense_Click writes.
			if (dr["licensenumber"].ToString()!=null && dr["licensenumber"].ToString().Length>14)
			{
				// For example, "X1234-ABCD-EFGH-IJKL" splits into X1234, ABCD, EFGH and IJKL for
				// the four boxes.
				parseLicenseNum = dr["licensenumber"].ToString().Split(delimiter);

				this.textBoxNum1.Text = parseLicenseNum[0];
				this.textBoxNum2.Text = parseLicenseNum[1];
				this.textBoxNum3.Text = parseLicenseNum[2];
				this.textBoxNum4.Text = parseLicenseNum[3];
			}
			
			// A stored key with its four dashes is 20 + 4 = 24 characters, and one of 20 or fewer
			// leaves the key boxes empty. Five split parts are indexed directly.
			if (dr["licensekey"].ToString()!=null && dr["licensekey"].ToString().Length>20)
			{
				// For example, "AAAA-BBBB-CCCC-DDDD-EEEE" splits into five parts of four
				// characters, one per key box.
				parseLicenseKey = dr["licensekey"].ToString().Split(delimiter);

				this.textBoxKey1.Text = parseLicenseKey[0];
				this.textBoxKey2.Text = parseLicenseKey[1];
				this.textBoxKey3.Text = parseLicenseKey[2];
				this.textBoxKey4.Text = parseLicenseKey[3];
				this.textBoxKey5.Text = parseLicenseKey[4];
			}

			try
			{
				// key_id picks the row that DoUpdateKey rewrites. A failed parse only shows a
				// message and keeps the previous key_id.
				this.key_id           = int.Parse(dr["keyid"].ToString());
			}
			catch(System.Exception err)
			{
				MessageBox.Show(err.Message);
			}
		}

		/// <summary>
		/// Clicking the first key box shows Submit. When a key is already stored, it also asks,
		/// with No as the default, before making all five key boxes writable.
		/// </summary>
		private void textBoxKey1_Click(object sender, System.EventArgs e)
		{
			if (dbconneted)
			{
                this.buttonSaveLicense.Show();
                // With no stored key the boxes were never made read-only, so no question is
                // needed.
                if (!this.keyNotFound)
                {
                    DialogResult dlgResult = MessageBox.Show("You are about to change your License Key.\nThe application will not run without correct license key.\nDo you want to proceed?", msgboxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (dlgResult == DialogResult.Yes)
                    {
                        this.textBoxKey1.ReadOnly = false;
                        this.textBoxKey2.ReadOnly = false;
                        this.textBoxKey3.ReadOnly = false;
                        this.textBoxKey4.ReadOnly = false;
                        this.textBoxKey5.ReadOnly = false;
                    }
                }
            }
            else
            {
                MessageBox.Show("Database is not connected", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}

		/// <summary>
		/// Works like textBoxKey1_Click but unlocks the four number boxes.
		/// </summary>
		private void textBoxNum1_Click(object sender, System.EventArgs e)
		{
			// Unlike the key box, the number box also requires the key table to exist before it
			// unlocks.
			if (this.dbconneted && this.keyTableExist)
			{
                this.buttonSaveLicense.Show();
                if (!this.keyNotFound)
                {
                    DialogResult dlgResult = MessageBox.Show("You are about to change your License Key.\nThe application will not run without correct license key.\nDo you want to proceed?", msgboxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (dlgResult == DialogResult.Yes)
                    {
                        this.textBoxNum1.ReadOnly = false;
                        this.textBoxNum2.ReadOnly = false;
                        this.textBoxNum3.ReadOnly = false;
                        this.textBoxNum4.ReadOnly = false;
                    }
                }
            }
            else
            {
                MessageBox.Show("Database is not connected", msgboxErrTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}

		//--------------- Validation of data by error provider ------------------

		private void cuaeServerIPAddress_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// None of the validating handlers set e.Cancel, so an error only shows the icon and
			// never holds focus or blocks a button.
			if (cuaeServerIPAddress.Text.Trim().Length == 0)
			{
				errorProvider1.SetError(cuaeServerIPAddress, "Server IP adress is required to access the database.");
			 	return;
			}
			
			// Validating fires only when focus moves to a control whose CausesValidation is true.
			// Exit has it set to false, so leaving this box for Exit shows no icon.
			if (!IsValidIPAddress(cuaeServerIPAddress.Text.Trim()))
			{
				errorProvider1.SetError(cuaeServerIPAddress, "Please enter a valid IP address.");
			 	return;
			}
			// An empty message removes the icon.
			errorProvider1.SetError(cuaeServerIPAddress, "");
		}

		/// <summary>
		/// Removes the icons from the six association fields that have Validating handlers, and
		/// leaves the server address box alone.
		/// </summary>
		private void clearErrMark()
		{
			errorProvider1.SetError(endpointIPAddress, "");
			errorProvider1.SetError(endpointExtension, "");
			errorProvider1.SetError(endpointProtocol, "");

			errorProvider1.SetError(associatedPhoneIPAddress, "");
			errorProvider1.SetError(associatedPhoneExtension, "");
			errorProvider1.SetError(allowCameraControl, "");
		}

		/// <summary>
		/// Runs the same two steps as the server address check: first emptiness, then the address
		/// pattern on the trimmed text.
		/// </summary>
		private void endpointIPAddress_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (endpointIPAddress.Text.Trim().Length == 0)
			{
				errorProvider1.SetError(endpointIPAddress, "Endpoint IP adress is required.");
			 	return;
			}
			
			if (!IsValidIPAddress(endpointIPAddress.Text.Trim()))
			{
				errorProvider1.SetError(endpointIPAddress, "Please enter a valid IP address.");
			 	return;
			}
			errorProvider1.SetError(endpointIPAddress, "");
		}

		private void endpointExtension_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Only emptiness and IsNumeric are checked, so the length and range of the extension
			// are not limited here.
			if (endpointExtension.Text.Trim().Length == 0)
			{
				errorProvider1.SetError(endpointExtension, "Endpoint extesion is required.");
			 	return;
			}
			
			// IsNumeric gets the untrimmed text. See IsNumeric for what passes.
			if (!IsNumeric(endpointExtension.Text))
			{
				errorProvider1.SetError(endpointExtension, "Extension number must be numerical.");
			 	return;
			}
			errorProvider1.SetError(endpointExtension, "");
		}


		private void endpointProtocol_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// With a DropDownList the text is empty only when no item is selected.
			if (endpointProtocol.Text.Trim().Length == 0)
			{
				errorProvider1.SetError(endpointProtocol, "Please select endpoint protocol.");
			 	return;
			}
			errorProvider1.SetError(endpointProtocol, "");
		}

		private void associatedPhoneIPAddress_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Uses the same address pattern as the endpoint address, applied to the trimmed text.
			if (associatedPhoneIPAddress.Text.Trim().Length == 0)
			{
				errorProvider1.SetError(associatedPhoneIPAddress, "Cisco phone IP adress is required.");
			 	return;
			}
			
			if (!IsValidIPAddress(associatedPhoneIPAddress.Text.Trim()))
			{
				errorProvider1.SetError(associatedPhoneIPAddress, "Please enter a valid IP address.");
			 	return;
			}
			errorProvider1.SetError(associatedPhoneIPAddress, "");
		}

		private void associatedPhoneExtension_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (associatedPhoneExtension.Text.Trim().Length == 0)
			{
				errorProvider1.SetError(associatedPhoneExtension, "Cisco phone extension is required.");
			 	return;
			}

			if (!IsNumeric(associatedPhoneExtension.Text))
			{
				errorProvider1.SetError(associatedPhoneExtension, "Cisco phone IP adress is required.");
			 	return;
			}
			errorProvider1.SetError(associatedPhoneExtension, "");
		}


		private void allowCameraControl_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Empty only while neither Yes nor No is selected.
			if (allowCameraControl.Text.Trim().Length==0)
			{
				errorProvider1.SetError(allowCameraControl, "Please select camera control.");
			 	return;
			}
			errorProvider1.SetError(allowCameraControl, "");

		}
		
		//-----------------------------//
		//	IsNumeric             		//
		//-----------------------------//
		private bool IsNumeric(string strText)
		{
			// Any exception from Parse, whether format or overflow, gives false. A null argument
			// also throws and so gives false.
			try
			{
				// Int32.Parse accepts surrounding spaces and a sign, so " 42 " and "-5" count as
				// numeric. "3000000000" is out of int range and fails.
				Int32.Parse(strText);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool IsValidIPAddress(string ipAddr)
		{
			string pattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
			// ExplicitCapture keeps the groups from capturing. Singleline only changes '.', and
			// the pattern uses the dot only escaped.
			System.Text.RegularExpressions.Regex reg = new Regex(pattern, RegexOptions.ExplicitCapture | RegexOptions.Singleline);
			return reg.IsMatch(ipAddr);
		}

		//-----------------------------//
		//	Validate Keys        		//
		//-----------------------------//

		private bool ValidateLicenseKey(string keyToCheck)
		{
			// Five key boxes of at most 4 characters give 20, so a key passes only when all five
			// boxes are full and hold nothing but A-Z or 0-9.
			if (keyToCheck.Length < 20)
				return false;

			// The class [^A-Z0-9] matches any character outside upper-case letters and digits, so
			// one such character anywhere rejects the key.
			Regex r = new Regex("[^A-Z0-9]");
			if (r.IsMatch(keyToCheck))
				return false;
			
			return true;
		}

		private bool ValidateLicenseNumber(string numToCheck)
		{
			// The four number boxes hold at most 5+4+4+4 = 17 characters, so this test passes only
			// when every box is full. The boxes upper-case their input, so the pattern below only
			// has to reject characters outside A-Z and 0-9.
			if (numToCheck.Length < 17) // 17 alphanumeric excluding the -
				return false;

			// The first box must begin with an upper-case X. For example, "X1234ABCDEFGHIJKL"
			// passes and "Y1234ABCDEFGHIJKL" fails.
			if (!numToCheck.StartsWith("X"))
				return false;

			Regex r = new Regex("[^A-Z0-9]");
			if (r.IsMatch(numToCheck))
				return false;
			
			return true;
		}

		private void cuaeServerIPAddress_TextChanged(object sender, System.EventArgs e)
		{
		}

	}//End class peadcmainform
}//End namespace PCEAdmin
