/*
 * Shows a fixed catalogue of test items in a list box and inserts a fresh copy of the chosen one
 * into a caller-supplied test program. The caller builds the form, calls setPosition with the
 * insertion point, and shows it. Choosing a row shows its description and enables Insert. Insert
 * or a double-click maps the row's index through a switch to a new item, and adds it before that
 * position. Both Insert and Cancel set the program's m_UpdateStatus flag before closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using testprogram.testitem;

namespace BriteFen
{
	public class PTool_ItemList:	Form
	{
		private Button			button_add;
		private Button			button_cancel;
		private ListBox			listBox1;
		private Label			label1;
		private GroupBox		groupBox1;
		private RichTextBox		richTextBox_details;
		private NumericUpDown	numericUpDown_position;

		private System.ComponentModel.Container components;
		/// <summary>
		/// Target of every insertion and of the m_UpdateStatus flag. Only the parameterless
		/// constructor creates its own.
		/// </summary>
		private testprogram.TestProgram m_TestProgram;

		/// <summary>
		/// Builds the catalogue, binds it, and only then stores the program. The selection handler
		/// fired during binding touches only the list, details box and Insert button, so this order
		/// is harmless.
		/// </summary>
		public PTool_ItemList(testprogram.TestProgram p_TestProgram)
		{
			InitializeComponent();

			// Fill ListBox
			System.Collections.ArrayList l_ItemList = new System.Collections.ArrayList();

			l_ItemList.Add( new ConnectDevice(0) );
			l_ItemList.Add( new ConnectDevice(1) );
			l_ItemList.Add( new ConnectDevice(2) );
			l_ItemList.Add( new DeviceInfo(15) );
			l_ItemList.Add( new DeviceInfo(107) );
			l_ItemList.Add( new DeviceInfo(200) );
			l_ItemList.Add( new ShortCheck(0) );
			l_ItemList.Add( new ShortCheck(1) );
			l_ItemList.Add( new OpenShort(0) );
			l_ItemList.Add( new OpenShort(1) );
			l_ItemList.Add( new OpenShort(10) );
			l_ItemList.Add( new OpenShort(11) );
			l_ItemList.Add( new OpenShort(20) );
			l_ItemList.Add( new OpenShort(21) );
			l_ItemList.Add( new NoiseTest(0) );
			l_ItemList.Add( new NoiseTest(1) );
			l_ItemList.Add( new NoiseTest(10) );
			l_ItemList.Add( new NoiseTest(11) );
			l_ItemList.Add( new ProgFlash(0) );
			l_ItemList.Add( new ProgFlash(1) );
			l_ItemList.Add( new SetupConfig(0) );	// Setup Config
			l_ItemList.Add( new SetupConfig(1) );	// Compare Flash
			l_ItemList.Add( new DrawBar(0) );
			l_ItemList.Add( new SetupPIDVID(0) );
			l_ItemList.Add( new SetupPIDVID(1) );
			l_ItemList.Add( new TouchPanel(0) );
			l_ItemList.Add( new TouchPanel(1) );
			l_ItemList.Add( new TouchPanel(2) );
			l_ItemList.Add( new TouchPanel(3) );
			l_ItemList.Add( new TouchPanel(4) );
			l_ItemList.Add( new TouchPanel(5) );
			l_ItemList.Add( new TouchPanel(6) );
			l_ItemList.Add( new PanelShift(0) );
			l_ItemList.Add( new PanelShift(1) );
			l_ItemList.Add( new PanelShift(2) );

			// DisplayMember and ValueMember name properties on the item objects. The list shows
			// each item's Type, and SelectedValue yields its Description for the details box.
			listBox1.DataSource		= l_ItemList;
			listBox1.DisplayMember	= "Type";
			listBox1.ValueMember	= "Description";
			richTextBox_details.Text= "";

			listBox1.Refresh();
			// Binding a data source selects the first row automatically; resetting to -1 starts
			// the dialog with nothing chosen.
			listBox1.SelectedIndex = -1;

			m_TestProgram = p_TestProgram;
		}

		/// <summary>
		/// This overload binds the same list to an empty program of its own and does not clear the
		/// initial selection.
		/// </summary>
		public PTool_ItemList()
		{
			InitializeComponent();
			m_TestProgram = new testprogram.TestProgram();

			// Fill ListBox
			System.Collections.ArrayList l_ItemList = new System.Collections.ArrayList();

			l_ItemList.Add( new ConnectDevice(0) );
			l_ItemList.Add( new ConnectDevice(1) );
			l_ItemList.Add( new ConnectDevice(2) );
			l_ItemList.Add( new DeviceInfo(15) );
			l_ItemList.Add( new DeviceInfo(107) );
			l_ItemList.Add( new DeviceInfo(200) );
			l_ItemList.Add( new ShortCheck(0) );
			l_ItemList.Add( new ShortCheck(1) );
			l_ItemList.Add( new OpenShort(0) );
			l_ItemList.Add( new OpenShort(1) );
			l_ItemList.Add( new OpenShort(10) );
			l_ItemList.Add( new OpenShort(11) );
			l_ItemList.Add( new OpenShort(20) );
			l_ItemList.Add( new OpenShort(21) );
			l_ItemList.Add( new NoiseTest(0) );
			l_ItemList.Add( new NoiseTest(1) );
			l_ItemList.Add( new NoiseTest(10) );
			l_ItemList.Add( new NoiseTest(11) );
			l_ItemList.Add( new ProgFlash(0) );
			l_ItemList.Add( new ProgFlash(1) );
			l_ItemList.Add( new SetupConfig(0) );	// Setup Config
			l_ItemList.Add( new SetupConfig(1) );	// Compare Flash
			l_ItemList.Add( new DrawBar(0) );
			l_ItemList.Add( new SetupPIDVID(0) );
			l_ItemList.Add( new SetupPIDVID(1) );
			l_ItemList.Add( new TouchPanel(0) );
			l_ItemList.Add( new TouchPanel(1) );
			l_ItemList.Add( new TouchPanel(2) );
			l_ItemList.Add( new TouchPanel(3) );
			l_ItemList.Add( new TouchPanel(4) );
			l_ItemList.Add( new TouchPanel(5) );
			l_ItemList.Add( new TouchPanel(6) );
			l_ItemList.Add( new PanelShift(0) );
			l_ItemList.Add( new PanelShift(1) );
			l_ItemList.Add( new PanelShift(2) );

			listBox1.DataSource		= l_ItemList;
			listBox1.DisplayMember	= "Type";
			listBox1.ValueMember	= "Description";
			richTextBox_details.Text= "";
		}

		/// <summary>
		/// Standard Form disposal: the designer container is released only on an explicit Dispose,
		/// not from the finalizer path, then the base class cleans up its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing == true)
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer-style layout. Insert starts disabled until a row is picked. The position
		/// spinner is hidden, disabled and read-only, so its value comes only from setPosition. The
		/// form is the window's CancelButton, so Esc runs the Cancel handler. Manual start position
		/// leaves placement to the caller.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager l_Resources = new System.ComponentModel.ComponentResourceManager(typeof(PTool_ItemList));
			this.button_add = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.richTextBox_details = new System.Windows.Forms.RichTextBox();
			this.numericUpDown_position = new System.Windows.Forms.NumericUpDown();
			this.groupBox1.SuspendLayout();
			this.numericUpDown_position.BeginInit();
			this.SuspendLayout();
			// 
			// button_add
			// 
			this.button_add.Enabled = false;
			this.button_add.Location = new System.Drawing.Point(52, 309);
			this.button_add.Name = "button_add";
			this.button_add.Size = new System.Drawing.Size(75, 23);
			this.button_add.TabIndex = 0;
			this.button_add.Text = "Insert";
			this.button_add.UseVisualStyleBackColor = true;
			this.button_add.Click += new System.EventHandler(this.button_add_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.Location = new System.Drawing.Point(215, 309);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(75, 23);
			this.button_cancel.TabIndex = 0;
			this.button_cancel.Text = "Cancel";
			this.button_cancel.UseVisualStyleBackColor = true;
			this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new System.Drawing.Point(12, 35);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(313, 147);
			this.listBox1.TabIndex = 1;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(115, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Pick one item in the list";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add( this.richTextBox_details );
			this.groupBox1.Location = new System.Drawing.Point(14, 197);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(311, 93);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Details";
			// 
			// richTextBox_details
			// 
			this.richTextBox_details.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox_details.Location = new System.Drawing.Point(6, 19);
			this.richTextBox_details.Name = "richTextBox_details";
			this.richTextBox_details.ReadOnly = true;
			this.richTextBox_details.Size = new System.Drawing.Size(228, 68);
			this.richTextBox_details.TabIndex = 0;
			this.richTextBox_details.Text = "";
			// 
			// numericUpDown_position
			// 
			this.numericUpDown_position.Enabled = false;
			this.numericUpDown_position.Location = new System.Drawing.Point(202, 7);
			this.numericUpDown_position.Name = "numericUpDown_position";
			this.numericUpDown_position.ReadOnly = true;
			this.numericUpDown_position.Size = new System.Drawing.Size(55, 20);
			this.numericUpDown_position.TabIndex = 4;
			this.numericUpDown_position.Visible = false;
			// 
			// PTool_ItemList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(337, 344);
			this.Controls.Add( this.numericUpDown_position );
			this.Controls.Add( this.groupBox1 );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.listBox1 );
			this.Controls.Add( this.button_cancel );
			this.Controls.Add( this.button_add );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(l_Resources.GetObject("$this.Icon")));
			this.Name = "PTool_ItemList";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "P-Tool - Item List";
			this.groupBox1.ResumeLayout(false);
			this.numericUpDown_position.EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Clears the details box first, so an empty selection leaves it blank. For a real
		/// selection it shows the bound Description and enables Insert. This handler never disables
		/// Insert again.
		/// </summary>
		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			richTextBox_details.Text		= "";

			if( listBox1.SelectedIndex != -1)
			{
				richTextBox_details.Text		= listBox1.SelectedValue.ToString();
				button_add.Enabled				= true;
			}
		}

		/// <summary>
		/// Cancel still raises m_UpdateStatus, so the caller refreshes the same way whether or not
		/// an item was inserted.
		/// </summary>
		private void button_cancel_Click(object sender, System.EventArgs e)
		{
			m_TestProgram.m_UpdateStatus	= true;
			this.Close();
		}

		/// <summary>
		/// Reads the target position, creates a new item matching the selected catalogue row, and
		/// inserts it with addBeforeTestItem. Every completed path, including the default warning,
		/// then raises m_UpdateStatus and closes the form.
		/// </summary>
		private void button_add_Click(object sender, System.EventArgs e)
		{
			int position;

			// decimal.ToInt32 truncates toward zero; the spinner holds whole numbers anyway, so a
			// value of 3 set through setPosition becomes position 3.
			position = decimal.ToInt32(numericUpDown_position.Value);

			// With nothing selected the handler returns early, without raising m_UpdateStatus and
			// without closing, so the dialog stays open.
			if(listBox1.SelectedItem == null)
			{
				return;
			}
			else
			{
				uint l_Idx;
				// The cast to uint is only reached with a real selection, because the null check
				// above excludes index -1.
				l_Idx = (uint)listBox1.SelectedIndex;

				switch(l_Idx)
				{
					// Each case builds its item from the same first argument as the matching
					// catalogue entry, plus the position and a display label. For example, index 3
					// is the DeviceInfo(15) entry, so it creates DeviceInfo(15, position, "Check
					// FWID").
					case 0:
						ConnectDevice l_Connect1;
						l_Connect1	= new ConnectDevice(0, position, "Connect");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_Connect1);
						break;
					case 1:
						ConnectDevice l_Connect2;
						l_Connect2	= new ConnectDevice(1, position, "Customer PID/VID");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_Connect2);
						break;
					case 2:
						ConnectDevice l_Connect3;
						l_Connect3	= new ConnectDevice(2, position, "Reset Device");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_Connect3);
						break;
					case 3:
						DeviceInfo l_DeviceInfo15;
						l_DeviceInfo15	= new DeviceInfo(15, position, "Check FWID");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_DeviceInfo15);
						break;
					case 4:
						DeviceInfo l_DeviceInfo107;
						l_DeviceInfo107	= new DeviceInfo(107, position, "Get HW/SN/FW");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_DeviceInfo107);
						break;
					case 5:
						DeviceInfo l_DeviceInfo200;
						l_DeviceInfo200	= new DeviceInfo(200, position, "Check RefImg Status");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_DeviceInfo200);
						break;
					case 6:
						ShortCheck l_ShortCheck0;
						l_ShortCheck0	= new ShortCheck(0, position, "Short Check - Std");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ShortCheck0);
						break;
					case 7:
						ShortCheck l_ShortCheck1;
						l_ShortCheck1	= new ShortCheck(1, position, "Short Check - CD");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ShortCheck1);
						break;
					case 8:
						OpenShort l_OpenShort0;
						l_OpenShort0	= new OpenShort(0, position, "Open Short - Avg");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_OpenShort0);
						break;
					case 9:
						OpenShort l_OpenShort1;
						l_OpenShort1	= new OpenShort(1, position, "Open Short - Std");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_OpenShort1);
						break;
					case 10:
						OpenShort l_OpenShort10;
						l_OpenShort10	= new OpenShort(10, position, "Open Short_Adv - Avg");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_OpenShort10);
						break;
					case 11:
						OpenShort l_OpenShort11;
						l_OpenShort11	= new OpenShort(11, position, "Open Short_Adv - Std");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_OpenShort11);
						break;
					case 12:
						OpenShort l_OpenShort20;
						l_OpenShort20	= new OpenShort(20, position, "Open Short_Cell - Avg");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_OpenShort20);
						break;
					case 13:
						OpenShort l_OpenShort21;
						l_OpenShort21	= new OpenShort(21, position, "Open Short_Cell - Std");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_OpenShort21);
						break;
					case 14:
						NoiseTest l_NoiseTest0;
						l_NoiseTest0	= new NoiseTest(0, position, "Noise Test - Min");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_NoiseTest0);
						break;
					case 15:
						NoiseTest l_NoiseTest1;
						l_NoiseTest1	= new NoiseTest(1, position, "Noise Test - Max");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_NoiseTest1);
						break;
					case 16:
						NoiseTest l_NoiseTest10;
						l_NoiseTest10	= new NoiseTest(10, position, "Noise Test_Adv - Min");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_NoiseTest10);
						break;
					case 17:
						NoiseTest l_NoiseTest11;
						l_NoiseTest11	= new NoiseTest(11, position, "Noise Test_Adv - Max");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_NoiseTest11);
						break;
					// Indexes 18 and 19 are the two ProgFlash entries, created with first
					// arguments 0 and 1.
					case 18:
						ProgFlash l_ProgFirmware;
						l_ProgFirmware	= new ProgFlash(0, position, "Program Firmware");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ProgFirmware);
						break;
					case 19:
						ProgFlash l_CmpFirmware;
						l_CmpFirmware	= new ProgFlash(1, position, "Compare Firmware");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_CmpFirmware);
						break;
					// Indexes 20 and 21 are the SetupConfig entries. Their labels here are the
					// ones given to the inserted items, independent of the trailing comments in
					// the catalogue.
					case 20:
						SetupConfig l_ProgConfig;
						l_ProgConfig	= new SetupConfig(0, position, "Program Flash (XMLS)");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ProgConfig);
						break;
					case 21:
						SetupConfig l_CmpConfig;
						l_CmpConfig	= new SetupConfig(1, position, "Compare Flash (XMLS)");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_CmpConfig);
						break;
					case 22:
						DrawBar l_DrawBar;
						l_DrawBar		= new DrawBar(0, position, "Draw Test");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_DrawBar);
						break;
					case 23:
						SetupPIDVID l_ProgPIDVID;
						l_ProgPIDVID	= new SetupPIDVID(0, position, "Program PID/VID");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ProgPIDVID);
						break;
					case 24:
						SetupPIDVID l_CmpPIDVID;
						l_CmpPIDVID		= new SetupPIDVID(1, position, "Compare PID/VID");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_CmpPIDVID);
						break;
					// Indexes 25 to 31 map in order to TouchPanel arguments 0 to 6. For example,
					// index 28 gives TouchPanel(3, position, "Show Gaussian").
					case 25:
						TouchPanel l_Calibration;
						l_Calibration	= new TouchPanel(0, position, "Calibration");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_Calibration);
						break;
					case 26:
						TouchPanel l_ShowTouchData;
						l_ShowTouchData	= new TouchPanel(1, position, "Show Touch Data");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ShowTouchData);
						break;
					case 27:
						TouchPanel l_GetXYValue;
						l_GetXYValue	= new TouchPanel(2, position, "Get X/Y Value");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_GetXYValue);
						break;
					case 28:
						TouchPanel l_Gaussian;
						l_Gaussian		= new TouchPanel(3, position, "Show Gaussian");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_Gaussian);
						break;
					case 29:
						TouchPanel l_DxDy;
						l_DxDy			= new TouchPanel(4, position, "DX/DY Manual");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_DxDy);
						break;
					case 30:
						TouchPanel l_ShowRefImg;
						l_ShowRefImg	= new TouchPanel(5, position, "Show Ref Image");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_ShowRefImg);
						break;
					case 31:
						TouchPanel l_SaveRawData;
						l_SaveRawData	= new TouchPanel(6, position, "Save Raw Data");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_SaveRawData);
						break;
					// Indexes 32 to 34, the last three catalogue rows, map to PanelShift arguments
					// 0 to 2.
					case 32:
						PanelShift l_MeasureSpots;
						l_MeasureSpots	= new PanelShift(0, position, "Measure Spots");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_MeasureSpots);
						break;
					case 33:
						PanelShift l_MeasureEdge;
						l_MeasureEdge	= new PanelShift(1, position, "Measure Edge Corner");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_MeasureEdge);
						break;
					case 34:
						PanelShift l_InverseCorner;
						l_InverseCorner	= new PanelShift(2, position, "Inverse Edge Corner");

						// Insert test item
						m_TestProgram.addBeforeTestItem(position, l_InverseCorner);
						break;
					// Reached only if the catalogue holds more rows than there are cases. Nothing
					// is inserted, but the form still raises m_UpdateStatus and closes after the
					// warning.
					default:
						MessageBox.Show( "Warning: The selected items can't be created.", "P-Tool: Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
						break;
				}
			}

			m_TestProgram.m_UpdateStatus = true;
			this.Close();
		}

		/// <summary>
		/// Sets the insertion point that Insert will use; without this call it stays at the
		/// spinner's initial value of 0. The designer sets no range, so NumericUpDown's default 0
		/// to 100 applies, and a value outside it makes the Value setter throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void setPosition(int p_Position)
		{
			decimal l_Value = (decimal)p_Position;
			numericUpDown_position.Value = l_Value;
		}

		/// <summary>
		/// Double-click reuses the Insert handler directly, bypassing the button's Enabled state. A
		/// double-click with no selected row hits the null check and leaves the dialog open.
		/// </summary>
		private void listBox1_DoubleClick(object sender, System.EventArgs e)
		{
			button_add_Click(sender, e);
		}
	}
}
