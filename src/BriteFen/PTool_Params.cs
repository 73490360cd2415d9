/*
 * Provides the window for defining and editing a test program: the upper list shows the program's
 * test items in order, and the lower tab shows a Name/Value/Min/Max grid for the selected item.
 * Preset or the NEW button replaces m_TestProgram, refreshWindow mirrors its items into listView1,
 * and a selection change stores the item in m_FocusItem and calls getItemDetail, which uses
 * getTestIndex to turn the item's XML type and name into a numeric code and adds one grid row per
 * parameter. Cell edits are normalized against the row's Min and Max text and enable UPDATE, whose
 * click calls UpdateItemDetail to write the rows back into m_FocusItem by fixed row index.
 * Inserting items is gated by a password once per form and handed to a separate item list window,
 * which flags m_UpdateStatus so the list is rebuilt when this form is activated again. For each
 * code, the row order built by getItemDetail and the row indexes read by UpdateItemDetail must
 * stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using ct_device;
using testprogram;
using testprogram.testitem;

namespace BriteFen
{
    public partial class PTool_Params : Form
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button_moveDown;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Button button_moveUp;
        private System.Windows.Forms.Button button_addItem;
        private System.Windows.Forms.Button button_delItem;
        private System.Windows.Forms.TextBox textBox_FileName;
        private System.Windows.Forms.Label label_prog_name;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button button_new;
        private System.Windows.Forms.Button button_open;
        private System.Windows.Forms.Button button_save;
        private System.Windows.Forms.Button button_saveas;
        private System.Windows.Forms.RichTextBox richTextBox_params;
        private System.Windows.Forms.ProgressBar progressBar_params;
        /// <summary>
        /// Item list window opened by Insert Item; it is created on first use or after it has been
        /// closed and disposed, otherwise the same instance is shown again with a new insert
        /// position.
        /// </summary>
        private PTool_ItemList PTool_ItemList_wnd;
        /// <summary>
        /// Device object supplied by the caller; each new TestProgram receives this reference, and
        /// its m_DefinedPSW entries supply the expected password in button_addItem_Click.
        /// </summary>
        private ct_device.SelsatiaDevice m_SelsatiaDevice;
        /// <summary>
        /// Program being edited. Preset and button_new_Click dispose the previous instance before
        /// replacing it, and the item list window is constructed with this same object.
        /// </summary>
        private testprogram.TestProgram m_TestProgram;
        /// <summary>
        /// Current program file path; Preset and setFileName set it and button_new_Click clears it
        /// to an empty string.
        /// </summary>
        private string m_FileName;
        /// <summary>
        /// Reset to an empty string by Preset and button_new_Click; otherwise only read and written
        /// through setNewFileName and getNewFileName.
        /// </summary>
        private string m_NewFileName;
        /// <summary>
        /// Test item whose parameters are in the grid; listView1_SelectedIndexChanged sets it
        /// before getItemDetail reads it, and UpdateItemDetail writes the edited rows back into it.
        /// </summary>
        private testprogram.testitem.TestItem m_FocusItem;
        private System.Windows.Forms.Button button_Update;
        private System.Windows.Forms.TabControl tabControl1;
        /// <summary>
        /// One grid per tab index, created lazily by setItemDetail at tabControl1.SelectedIndex.
        /// getItemDetail replaces the whole array with ten empty slots and then creates a single
        /// page, so the slot of that page is the one filled.
        /// </summary>
        private System.Windows.Forms.DataGridView[] arrayDGV;
        /// <summary>
        /// List index whose parameters are shown, recorded at the end of a completed selection
        /// change; it is used to put the selection back when the user tries to leave a row whose
        /// edits are still pending.
        /// </summary>
        private int i_OldListIndex;
        /// <summary>
        /// Set when the user answers Yes to the pending-edit prompt; the next attempt to select a
        /// different row is then undone once without a prompt, and the flag is cleared.
        /// </summary>
        private bool b_ListMessage;
        /// <summary>
        /// Becomes true after the first correct password, so later Insert Item clicks on this form
        /// skip the password dialog.
        /// </summary>
        private bool b_BypassPassword;
        private System.ComponentModel.Container components;

        public PTool_Params(SelsatiaDevice p_SelsatiaDevice, RichTextBox p_richTextBox_params, ProgressBar p_progressBar_params)
        {
            // The rich text box and progress bar come from the caller; the form keeps the
            // references next to the device object.
            this.richTextBox_params = p_richTextBox_params;
            this.progressBar_params = p_progressBar_params;
            this.m_SelsatiaDevice = p_SelsatiaDevice;

            // If building the controls throws, the base form's resources are released and the same
            // exception is rethrown to the caller.
            try
            {
                InitializeComponent();

                // Ten grid slots, the same size getItemDetail allocates each time it builds a
                // parameter page.
                this.arrayDGV = new DataGridView[10];
                // Initial state: no pending-edit answer recorded, row 0 as the last shown row, and
                // the password still required.
                this.b_ListMessage = false;
                this.i_OldListIndex = 0;
                this.b_BypassPassword = false;

                // Details view is needed for the three columns added below to be visible.
                this.listView1.View = System.Windows.Forms.View.Details;
                this.listView1.LabelEdit = false; // System.Columns cannot be edited...
                // Full row select lets a click on any column select the whole item.
                this.listView1.FullRowSelect = true;
                // No sorting keeps the list in program order, so a list index can be passed
                // straight to getTestItem and removeTestItem.
                this.listView1.Sorting = System.Windows.Forms.SortOrder.None;

                // Column order matches refreshWindow: position number, then XML test type, then
                // XML test name.
                this.listView1.Columns.Add("Position", 50, HorizontalAlignment.Left);
                this.listView1.Columns.Add("Type", 120, HorizontalAlignment.Left);
                this.listView1.Columns.Add("Name", 250, HorizontalAlignment.Left);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Called from Dispose(true) to release designer components when the container exists.
        /// </summary>
        void Cleanup()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        /// <summary>
        /// Builds the layout and wires every event handler; Delete, Move Up and Move Down start
        /// disabled until a selection or UpdateButton enables them.
        /// </summary>
        void InitializeComponent(){
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PTool_Params));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button_moveDown = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.button_moveUp = new System.Windows.Forms.Button();
            this.button_addItem = new System.Windows.Forms.Button();
            this.button_delItem = new System.Windows.Forms.Button();
            this.textBox_FileName = new System.Windows.Forms.TextBox();
            this.label_prog_name = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.button_Update = new System.Windows.Forms.Button();
            this.button_new = new System.Windows.Forms.Button();
            this.button_open = new System.Windows.Forms.Button();
            this.button_save = new System.Windows.Forms.Button();
            this.button_saveas = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.button_moveDown);
            this.groupBox1.Controls.Add(this.listView1);
            this.groupBox1.Controls.Add(this.button_moveUp);
            this.groupBox1.Controls.Add(this.button_addItem);
            this.groupBox1.Controls.Add(this.button_delItem);
            this.groupBox1.Location = new System.Drawing.Point(12, 41);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(548, 189);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "1. Define";
            // 
            // button_moveDown
            // 
            this.button_moveDown.Enabled = false;
            this.button_moveDown.Location = new System.Drawing.Point(459, 152);
            this.button_moveDown.Name = "button_moveDown";
            this.button_moveDown.Size = new System.Drawing.Size(75, 23);
            this.button_moveDown.TabIndex = 4;
            this.button_moveDown.Text = "Move Down";
            this.button_moveDown.UseVisualStyleBackColor = true;
            this.button_moveDown.Click += new System.EventHandler(this.button_moveDown_Click);
            // 
            // listView1
            // 
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(15, 22);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(429, 153);
            this.listView1.TabIndex = 2;
            this.listView1.TabStop = false;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // button_moveUp
            // 
            this.button_moveUp.Enabled = false;
            this.button_moveUp.Location = new System.Drawing.Point(459, 114);
            this.button_moveUp.Name = "button_moveUp";
            this.button_moveUp.Size = new System.Drawing.Size(75, 23);
            this.button_moveUp.TabIndex = 4;
            this.button_moveUp.Text = "Move Up";
            this.button_moveUp.UseVisualStyleBackColor = true;
            this.button_moveUp.Click += new System.EventHandler(this.button_moveUp_Click);
            // 
            // button_addItem
            // 
            this.button_addItem.Location = new System.Drawing.Point(459, 22);
            this.button_addItem.Name = "button_addItem";
            this.button_addItem.Size = new System.Drawing.Size(75, 23);
            this.button_addItem.TabIndex = 4;
            this.button_addItem.Text = "Insert Item";
            this.button_addItem.UseVisualStyleBackColor = true;
            this.button_addItem.Click += new System.EventHandler(this.button_addItem_Click);
            // 
            // button_delItem
            // 
            this.button_delItem.Enabled = false;
            this.button_delItem.Location = new System.Drawing.Point(459, 60);
            this.button_delItem.Name = "button_delItem";
            this.button_delItem.Size = new System.Drawing.Size(75, 23);
            this.button_delItem.TabIndex = 4;
            this.button_delItem.Text = "Delete Item";
            this.button_delItem.UseVisualStyleBackColor = true;
            this.button_delItem.Click += new System.EventHandler(this.button_delItem_Click);
            // 
            // textBox_FileName
            // 
            this.textBox_FileName.Location = new System.Drawing.Point(106, 12);
            this.textBox_FileName.Name = "textBox_FileName";
            this.textBox_FileName.Size = new System.Drawing.Size(256, 20);
            this.textBox_FileName.TabIndex = 5;
            // 
            // label_prog_name
            // 
            this.label_prog_name.AutoSize = true;
            this.label_prog_name.Location = new System.Drawing.Point(32, 15);
            this.label_prog_name.Name = "label_prog_name";
            this.label_prog_name.Size = new System.Drawing.Size(68, 13);
            this.label_prog_name.TabIndex = 3;
            this.label_prog_name.Text = "Program File:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tabControl1);
            this.groupBox2.Controls.Add(this.button_Update);
            this.groupBox2.Location = new System.Drawing.Point(12, 240);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(547, 297);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "2. Edit";
            // 
            // tabControl1
            // 
            this.tabControl1.Location = new System.Drawing.Point(8, 18);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(533, 234);
            this.tabControl1.TabIndex = 14;
            // 
            // button_Update
            // 
            this.button_Update.Location = new System.Drawing.Point(229, 258);
            this.button_Update.Name = "button_Update";
            this.button_Update.Size = new System.Drawing.Size(89, 30);
            this.button_Update.TabIndex = 13;
            this.button_Update.Text = "UPDATE";
            this.button_Update.UseVisualStyleBackColor = true;
            this.button_Update.Click += new System.EventHandler(this.button_Update_Click);
            // 
            // button_new
            // 
            this.button_new.Location = new System.Drawing.Point(13, 551);
            this.button_new.Name = "button_new";
            this.button_new.Size = new System.Drawing.Size(93, 32);
            this.button_new.TabIndex = 8;
            this.button_new.Text = "NEW";
            this.button_new.UseVisualStyleBackColor = true;
            this.button_new.Click += new System.EventHandler(this.button_new_Click);
            // 
            // button_open
            // 
            this.button_open.Location = new System.Drawing.Point(162, 551);
            this.button_open.Name = "button_open";
            this.button_open.Size = new System.Drawing.Size(93, 32);
            this.button_open.TabIndex = 9;
            this.button_open.Text = "OPEN";
            this.button_open.UseVisualStyleBackColor = true;
            this.button_open.Click += new System.EventHandler(this.button_open_Click);
            // 
            // button_save
            // 
            this.button_save.Location = new System.Drawing.Point(314, 551);
            this.button_save.Name = "button_save";
            this.button_save.Size = new System.Drawing.Size(93, 32);
            this.button_save.TabIndex = 10;
            this.button_save.Text = "SAVE";
            this.button_save.UseVisualStyleBackColor = true;
            this.button_save.Click += new System.EventHandler(this.button_save_Click);
            // 
            // button_saveas
            // 
            this.button_saveas.Location = new System.Drawing.Point(466, 551);
            this.button_saveas.Name = "button_saveas";
            this.button_saveas.Size = new System.Drawing.Size(93, 32);
            this.button_saveas.TabIndex = 11;
            this.button_saveas.Text = "SAVE AS";
            this.button_saveas.UseVisualStyleBackColor = true;
            this.button_saveas.Click += new System.EventHandler(this.button_saveas_Click);
            // 
            // PTool_Params
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(574, 606);
            this.Controls.Add(this.button_saveas);
            this.Controls.Add(this.button_save);
            this.Controls.Add(this.button_open);
            this.Controls.Add(this.button_new);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.textBox_FileName);
            this.Controls.Add(this.label_prog_name);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PTool_Params";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PTool_Params";
            this.Activated += new System.EventHandler(this.PTool_Params_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PTool_Params_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PTool_Params_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Stores a program file path without loading anything; Preset is the method that reads a
        /// file.
        /// </summary>
        public void setFileName(string filename)
        {
            this.m_FileName = filename;
        }
        /// <summary>
        /// Returns the stored path, which is an empty string after NEW.
        /// </summary>
        public string getFileName()
        {
            return this.m_FileName;
        }
        /// <summary>
        /// Stores a second file name; Preset and button_new_Click reset it to empty.
        /// </summary>
        public void setNewFileName(string filename)
        {
            this.m_NewFileName = filename;
        }
        public string getNewFileName()
        {
            return this.m_NewFileName;
        }
        /// <summary>
        /// Enables Delete and both Move buttons whenever the program has at least one item, without
        /// checking for a selection; with no program or an empty one it falls back to ClearButton.
        /// </summary>
        public void UpdateButton()
        {
            if (this.m_TestProgram != null && this.m_TestProgram.getItemCount() > 0)
            {
                this.button_delItem.Enabled = true;
                this.button_moveUp.Enabled = true;
                this.button_moveDown.Enabled = true;
            }
            else
            {
                this.ClearButton();
            }
        }
        /// <summary>
        /// Disables the item buttons and UPDATE and removes the parameter page, so the edit area
        /// stays empty until a row is selected again.
        /// </summary>
        public void ClearButton()
        {
            this.button_delItem.Enabled = false;
            this.button_moveDown.Enabled = false;
            this.button_moveUp.Enabled = false;
            this.ClearTabPages();
            this.button_Update.Enabled = false;
        }
        /// <summary>
        /// Removes the parameter tab pages and releases each page with its grid and its font.
        /// </summary>
        void ClearTabPages()
        {
            // The pages are copied into an array and the collection cleared first, so each page is
            // disposed after it has left the tab control rather than while the collection is being
            // walked.
            Control[] l_Pages = new Control[this.tabControl1.Controls.Count];
            this.tabControl1.Controls.CopyTo(l_Pages, 0);
            this.tabControl1.Controls.Clear();
            foreach (Control l_Page in l_Pages)
            {
                // The font is read before the page is disposed; getItemDetail gives every page it
                // creates its own font object.
                Font l_Font = l_Page.Font;
                l_Page.Dispose();
                l_Font.Dispose();
            }
        }
        /// <summary>
        /// Loads a program file into a fresh TestProgram, shows its name and item list, and leaves
        /// no row selected and no parameter page open.
        /// </summary>
        public void Preset(string filename)
        {
            FileStream fs = null;
            string decpath=null;

            // The path is kept even when nothing can be read from it.
            this.m_FileName = filename; // "Default.Zalnoza8806Param"
            this.m_NewFileName = "";
            // The previous program is disposed before the reference is replaced.
            if (this.m_TestProgram != null)
                this.m_TestProgram.Dispose();
            this.m_TestProgram = new testprogram.TestProgram();
            this.m_TestProgram.m_SelsatiaDevice = this.m_SelsatiaDevice; // for XML select files ...
            // Cleared so that PTool_Params_Activated does not rebuild the list for this load;
            // refreshWindow below does that directly.
            this.m_TestProgram.m_UpdateStatus = false;

            // When Module1.Decrypt_file returns false, no stream is opened and the new, empty
            // program is shown.
            if (Module1.Decrypt_file(this.m_FileName))
            {
                decpath = Module1.Dec_fileName(this.m_FileName);
                // The stream is opened on the path returned by Module1.Dec_fileName, not on the
                // path the caller passed in.
                fs = new FileStream(decpath, FileMode.Open);
                try
                {
                    this.m_TestProgram.loadProgram(fs);
                }
                finally
                {
                    // The stream is closed, then a 100 ms pause, then the file at that path is
                    // deleted; this also runs when loadProgram throws, and the exception then
                    // continues to the caller.
                    fs.Close();
                    Module1.Sleep(100);
                    File.Delete(decpath);
                }
            }            

            // The name shown comes from the loaded program, or from the empty one when nothing was
            // read.
            this.textBox_FileName.Text = this.m_TestProgram.getProgramName();
            this.refreshWindow();
            // After the rebuild nothing is selected, so the item buttons and UPDATE are disabled
            // and any page is removed.
            this.ClearButton();
        }

        /// <summary>
        /// Returns false only when the list has items and none of them is selected, optionally
        /// selecting the first item; an empty list or any selection returns true. Every call shown
        /// passes false.
        /// </summary>
        Boolean CheckItemIndex(Boolean setFocus)
        {
            int index;
            int slectCount = 0;

            for (index = 0; index < this.listView1.Items.Count; index++)
            {
                if (this.listView1.Items[index].Selected)
                {
                    slectCount++;
                }
            }

            // Example: three rows and none selected gives false; three rows with row 1 selected
            // gives true.
            if (slectCount == 0 && this.listView1.Items.Count > 0)
            {
                if (setFocus)
                    this.listView1.Items[0].Selected = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds listView1 from the program's linked list, one row per test item in list order,
        /// so row index and program index stay equal.
        /// </summary>
        void refreshWindow()
        {
            ListViewItem lvItem = null;
            TestItem ptItem = null;
            LinkedList<TestItem> itemList = null;

            this.listView1.Items.Clear();
            // Repaints at once so an empty program shows an empty list before the early return.
            listView1.Refresh(); // repaint

            // With no items there is nothing to add and the list stays empty.
            if (this.m_TestProgram.getItemCount() == 0)
            {
                return;
            }

            itemList = this.m_TestProgram.getTestList();

            foreach(TestItem item in itemList) {
                ptItem = item;
                // The stored Position is shown as is; delete and move call updatePositions before
                // refreshing so the numbers follow the new order.
                int index = ptItem.Position;
                lvItem = new ListViewItem(index.ToString());
                lvItem.SubItems.Add(ptItem.getXmlTestType());
                lvItem.SubItems.Add(ptItem.getXmlTestName());
                this.listView1.Items.Add(lvItem);
            }

            this.listView1.Refresh();
        }
        /// <summary>
        /// Insert Item handler: checks the password once per form, then opens the item list window
        /// at the insert position.
        /// </summary>
        private void button_addItem_Click(object sender, EventArgs e)
        {
            int i = 0;
            string passwd = null;
            System.Collections.IEnumerator selection = null;
            PasswordForm dlg = null;

            // The check is skipped after one correct entry on this form instance.
            if (!this.b_BypassPassword)
            {
                Boolean isCheck = false;
                SByte byStr;

                dlg = new PasswordForm();
                dlg.setTitle("Enter PASSWORD ...", 8);

                DialogResult dr = dlg.ShowDialog();
                // After the modal dialog closes, this form is brought forward and pending window
                // messages are processed before the result is checked.
                this.BringToFront();
                Application.DoEvents();

                if (dr == DialogResult.OK)
                {
                    passwd = "";
                    // The expected text is built from the first eight entries of m_DefinedPSW,
                    // each cast to SByte and converted to one char; Convert.ToChar throws for a
                    // negative SByte, so each entry must be in 0 to 127. The comparison with the
                    // dialog text is exact and case-sensitive.
                    for (i = 0; i < 8; i++)
                    {
                        byStr = (SByte)this.m_SelsatiaDevice.m_DefinedPSW[i];
                        passwd += Convert.ToChar(byStr);
                    }

                    if (passwd == dlg.getPasswordText())
                    {
                        isCheck = true;
                    }
                    else
                    {
                        // A wrong entry leaves b_BypassPassword false, so the next click asks
                        // again.
                        MessageBox.Show("Warning: Wrong password !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    // Reached only on an exact match.
                    this.b_BypassPassword = true;
                }
                else
                {
                    // Cancel or any result other than OK leaves without changing anything.
                    return;
                }
            }

            if (this.m_TestProgram == null)
            {
                MessageBox.Show("Warning: TestProgram content is NULL !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // A window that was closed has been disposed, so a new one is built; an open one is
            // reused.
            if (this.PTool_ItemList_wnd == null || this.PTool_ItemList_wnd.IsDisposed)
            {
                this.PTool_ItemList_wnd = new PTool_ItemList(this.m_TestProgram);
                // When the item list window closes, the same logic as activation runs, so the list
                // is rebuilt if m_UpdateStatus was set by the insert.
                this.PTool_ItemList_wnd.FormClosed += delegate { this.PTool_Params_Activated(this, EventArgs.Empty); };
            }

            // The first selected index becomes the insert position; with nothing selected the item
            // count is passed. Example: four items and no selection gives setPosition(4), one past
            // the last index.
            selection = this.listView1.SelectedIndices.GetEnumerator();
            if (selection.MoveNext())
            {
                this.PTool_ItemList_wnd.setPosition((int)selection.Current);
            }
            else
            {
                this.PTool_ItemList_wnd.setPosition(this.m_TestProgram.getItemCount());
            }

            // Left is set to this form's width in screen coordinates, and Top to this form's top
            // plus half of the item list window's height.
            this.PTool_ItemList_wnd.Left = this.Width;
            this.PTool_ItemList_wnd.Top = this.Top + (this.PTool_ItemList_wnd.Height / 2);
            // Show rather than ShowDialog, so both windows stay usable while items are inserted.
            this.PTool_ItemList_wnd.Show();
        }

        /// <summary>
        /// NEW handler: discards the current program and starts an empty one tied to the same
        /// device.
        /// </summary>
        private void button_new_Click(object sender, EventArgs e)
        {
            // The old program is disposed before the reference is replaced.
            if (this.m_TestProgram != null)
                this.m_TestProgram.Dispose();
            this.m_TestProgram = new testprogram.TestProgram();
            this.m_TestProgram.m_SelsatiaDevice = this.m_SelsatiaDevice; // for XML select files ...
            this.m_TestProgram.m_UpdateStatus = false;

            // Both file names are cleared, while the name box gets a default program name.
            this.m_FileName = this.m_NewFileName = "";
            this.listView1.Items.Clear();
            this.textBox_FileName.Text = "defaultProgram";
            // The new program has no items, so UpdateButton falls through to ClearButton,
            // disabling the item buttons and removing any page.
            this.UpdateButton();
        }

        /// <summary>
        /// Deletes the selected item from both the list and the program, then renumbers and
        /// rebuilds the list.
        /// </summary>
        private void button_delItem_Click(object sender, EventArgs e)
        {
            int index = 0;
            System.Collections.IEnumerator selection = null;

            // Nothing happens when items exist and none is selected.
            if (!this.CheckItemIndex(false))
            {
                return;
            }

            // The first selected index is used; MultiSelect is off in InitializeComponent, so
            // there is at most one.
            selection = this.listView1.SelectedIndices.GetEnumerator();
            selection.MoveNext();
            index = (int)selection.Current;
            // The same index is removed from the view and from the program, keeping the two
            // aligned until refreshWindow rebuilds the view.
            this.listView1.Items.RemoveAt(index);
            this.m_TestProgram.removeTestItem(index);

            if (this.listView1.Items.Count == 0)
                this.button_delItem.Enabled = false;

            // Renumbering comes before the rebuild so the Position column shows the new numbers.
            this.m_TestProgram.updatePositions();
            this.refreshWindow();
            // After the rebuild no row is selected; UpdateButton still enables Delete and Move
            // while items remain, or clears everything when the last one is gone.
            this.UpdateButton();
        }

        /// <summary>
        /// Moves the selected item one place earlier in the program and reselects a row so its
        /// parameters load again.
        /// </summary>
        private void button_moveUp_Click(object sender, EventArgs e)
        {
            int index = 0;
            System.Collections.IEnumerator selection = null;
            TestItem item = null;

            if (!this.CheckItemIndex(false))
            {
                return;
            }

            selection = this.listView1.SelectedIndices.GetEnumerator();
            selection.MoveNext();
            index = (int)selection.Current;
            // This removal only affects the view; refreshWindow rebuilds every row from the
            // program below.
            this.listView1.Items.RemoveAt(index);
            // The item is fetched by its index before the move, because moveUpTestItem takes the
            // item itself rather than an index.
            item = this.m_TestProgram.getTestItem(index);
            this.m_TestProgram.moveUpTestItem(item);

            this.m_TestProgram.updatePositions();
            this.refreshWindow();

            // Selecting a row fires listView1_SelectedIndexChanged, which loads that item's
            // parameters. Example: moving index 3 selects index 2; at index 0 row 0 is selected
            // again.
            if (index > 0)
            {
                this.listView1.Items[index - 1].Selected = true;  
            }
            else
            {
                this.listView1.Items[index].Selected = true;  
            }
        }

        /// <summary>
        /// Moves the selected item one place later in the program and reselects a row so its
        /// parameters load again.
        /// </summary>
        private void button_moveDown_Click(object sender, EventArgs e)
        {
            int index = 0;
            System.Collections.IEnumerator selection = null;
            TestItem item = null;

            if (!this.CheckItemIndex(false))
            {
                return;
            }

            selection = this.listView1.SelectedIndices.GetEnumerator();
            selection.MoveNext();
            index = (int)selection.Current;
            this.listView1.Items.RemoveAt(index);
            // As with moving up, the item is fetched before the move because moveDownTestItem
            // takes the item.
            item = this.m_TestProgram.getTestItem(index);
            this.m_TestProgram.moveDownTestItem(item);

            this.m_TestProgram.updatePositions();
            this.refreshWindow();

            // Example: in a five-row list, moving index 1 selects index 2, and moving index 4
            // selects index 4 again, since it is the last row.
            if (index < this.listView1.Items.Count - 1)
            {
                this.listView1.Items[index + 1].Selected = true;  
            }
            else
            {
                this.listView1.Items[index].Selected = true;  
            }
        }
        /// <summary>
        /// m_UpdateStatus is set outside this form when the program changes, for example after an
        /// insert in the item list window. The list is rebuilt when this window regains focus or
        /// the item list window closes.
        /// </summary>
        private void PTool_Params_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so the flag must be cleared below or the list would be
            // rebuilt each time the window gains focus.
            if (this.m_TestProgram.m_UpdateStatus)
            {
                this.refreshWindow();
                // The rebuild drops the selection, so the item buttons are disabled and the old
                // page is removed.
                this.ClearButton();
                this.m_TestProgram.m_UpdateStatus = false;
            }
        }

        /// <summary>
        /// Keeps the grid in step with the selected row and guards parameter edits that have not
        /// been written back with UPDATE.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index;
            System.Collections.IEnumerator selection = null;
            ListView.SelectedIndexCollection sic;

            sic = this.listView1.SelectedIndices;
            selection = sic.GetEnumerator();

            // No row selected, as when a row is deselected: pending edits (UPDATE enabled) are
            // kept on screen, otherwise the editing controls are cleared.
            if (!selection.MoveNext())
            {
                if (this.button_Update.Enabled)
                    return;

                this.ClearButton();
                return;
            }

            // The first selected index; MultiSelect is off, so there is at most one.
            index = (int)selection.Current;

            // m_FocusItem follows whichever row is selected when this runs, including the old row
            // when the selection is put back below and this handler runs again.
            this.m_FocusItem = this.m_TestProgram.getTestItem(index);

            // Pending edits exist and a different row was chosen.
            if ((index != this.i_OldListIndex) && (this.button_Update.Enabled))
            {
                // The user already chose to keep the edits once, so the selection goes back to the
                // edited row without a prompt and the flag is cleared.
                if (this.b_ListMessage)
                {
                    this.listView1.Items[this.i_OldListIndex].Selected = true;
                    this.b_ListMessage = false;
                    return;
                }

                // Yes keeps the edits by reselecting the old row, so UPDATE can still be pressed
                // for it; No discards them by disabling UPDATE and goes on to show the newly
                // chosen row.
                DialogResult dr = MessageBox.Show("Warning: Parameters have changed, do you want to update it ? (Yes=PASS / No=FAIL)", "SelsaTia GUI - Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    this.listView1.Items[this.i_OldListIndex].Selected = true;
                    this.b_ListMessage = true;
                    return;
                }
                else
                {
                    this.button_Update.Enabled = false;
                    this.b_ListMessage = false;
                }
            }

            // UPDATE still enabled here means the same row was selected again with edits pending,
            // so the grid is left untouched.
            if (this.button_Update.Enabled)
                return;

            this.button_delItem.Enabled = true;

            // Move buttons are enabled here only when there are at least two rows; with one row
            // only Delete is enabled.
            if (this.listView1.Items.Count > 1)
            {
                this.button_moveDown.Enabled = true;
                this.button_moveUp.Enabled = true;
            }

            // The page is rebuilt from m_FocusItem, and the index is recorded only after that
            // succeeds.
            this.getItemDetail();
            this.i_OldListIndex = index;
        }

        /// <summary>
        /// Appends one row to the grid of the selected tab, creating and configuring that grid on
        /// first use. The Min and Max text chosen by getItemDetail later decides how
        /// dataGridView_CellEndEdit parses the Value cell and whether a double-click opens a file
        /// dialog.
        /// </summary>
        void setItemDetail(string p_Name, string p_Value, string p_Min, string p_Max)
        {
            DataGridView dataGridView = null;
            DataGridViewTextBoxColumn dgvCol1 = null;
            DataGridViewTextBoxColumn dgvCol2 = null;
            DataGridViewTextBoxColumn dgvCol3 = null;
            DataGridViewTextBoxColumn dgvCol4 = null;
            DataGridViewColumn[] cols = null;
            int index = 0;

            // A grid is created only when the slot is empty, so the cell handlers below are
            // attached once per grid.
            if (this.arrayDGV[this.tabControl1.SelectedIndex] == null)
            {
                // -------------------------
                //  Name | Value | Min | Max
                // -------------------------
                //  ...  |  ...  | ... | ...
                // -------------------------
                dataGridView = new DataGridView();
                // The new grid is stored in the slot for the selected tab index before it is
                // configured through the array.
                dataGridView.Enabled = true;
                this.arrayDGV.SetValue(dataGridView, this.tabControl1.SelectedIndex);

                // Users can neither add nor delete rows, so the row count and order stay exactly
                // as getItemDetail built them, which UpdateItemDetail relies on.
                this.arrayDGV[this.tabControl1.SelectedIndex].AllowUserToAddRows = false;
                this.arrayDGV[this.tabControl1.SelectedIndex].AllowUserToDeleteRows = false;
                this.arrayDGV[this.tabControl1.SelectedIndex].ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;

                // Light and dark gray alternate between rows.
                Color color = System.Drawing.Color.LightGray;
                this.arrayDGV[this.tabControl1.SelectedIndex].RowsDefaultCellStyle.BackColor = color;
                color = System.Drawing.Color.DarkGray;
                this.arrayDGV[this.tabControl1.SelectedIndex].AlternatingRowsDefaultCellStyle.BackColor = color;

                // Only the Value column can be edited; Name, Min and Max are read-only.
                dgvCol1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
                dgvCol1.Name = "Name";
                dgvCol1.HeaderText = "Name";
                dgvCol1.ReadOnly = true;
                dgvCol1.Visible = true;
                dgvCol1.Width = 180;
                // Sorting is disabled on every column so row indexes never change.
                dgvCol1.SortMode = DataGridViewColumnSortMode.NotSortable;

                dgvCol2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
                dgvCol2.Name = "Value";
                dgvCol2.HeaderText = "Value";
                dgvCol2.ReadOnly = false;
                dgvCol2.Visible = true;
                dgvCol2.Width = 180;
                dgvCol2.SortMode = DataGridViewColumnSortMode.NotSortable;

                dgvCol3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
                dgvCol3.Name = "Min";
                dgvCol3.HeaderText = "Min.";
                dgvCol3.ReadOnly = true;
                dgvCol3.Visible = true;
                dgvCol3.Width = 60;
                dgvCol3.SortMode = DataGridViewColumnSortMode.NotSortable;

                dgvCol4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
                dgvCol4.Name = "Max";
                dgvCol4.HeaderText = "Max.";
                dgvCol4.ReadOnly = true;
                dgvCol4.Visible = true;
                dgvCol4.Width = 60;
                dgvCol4.SortMode = DataGridViewColumnSortMode.NotSortable;

                cols = new DataGridViewColumn[4] { dgvCol1, dgvCol2, dgvCol3, dgvCol4 };

                this.arrayDGV[this.tabControl1.SelectedIndex].Columns.AddRange(cols);
                // The grid is placed at the top left of the page at a fixed size.
                this.arrayDGV[this.tabControl1.SelectedIndex].Location = new System.Drawing.Point(4, 4);
                // The grid is named DGV followed by its tab index, for example DGV0.
                this.arrayDGV[this.tabControl1.SelectedIndex].Name = "DGV" + this.tabControl1.SelectedIndex;
                this.arrayDGV[this.tabControl1.SelectedIndex].Size = new System.Drawing.Size(560, 200);

                // Double-click opens file dialogs, end-of-edit normalizes the value, and
                // validation rejects empty text.
                this.arrayDGV[this.tabControl1.SelectedIndex].CellDoubleClick += new DataGridViewCellEventHandler(dataGridView_CellDoubleClick);
                this.arrayDGV[this.tabControl1.SelectedIndex].CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellEndEdit);
                this.arrayDGV[this.tabControl1.SelectedIndex].CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);

                // The grid becomes a child of the selected page, so disposing the page in
                // ClearTabPages also disposes the grid.
                this.tabControl1.SelectedTab.Controls.Add(this.arrayDGV[this.tabControl1.SelectedIndex]);
            }

            // With AllowUserToAddRows off there is no placeholder row, so the last row is the one
            // just added.
            this.arrayDGV[this.tabControl1.SelectedIndex].Rows.Add();
            index = this.arrayDGV[this.tabControl1.SelectedIndex].RowCount - 1;
            this.arrayDGV[this.tabControl1.SelectedIndex].Rows[index].Cells["Name"].Value = p_Name;
            this.arrayDGV[this.tabControl1.SelectedIndex].Rows[index].Cells["Value"].Value = p_Value;
            this.arrayDGV[this.tabControl1.SelectedIndex].Rows[index].Cells["Min"].Value = p_Min;
            this.arrayDGV[this.tabControl1.SelectedIndex].Rows[index].Cells["Max"].Value = p_Max;
            // Refreshes any cell being edited so it shows the newly set values.
            this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
        }

        /// <summary>
        /// Min text of "xml", "bin" or "txt" marks a row that holds a file path; double-clicking
        /// such a row opens a file dialog with a matching filter and writes the chosen path into
        /// Value.
        /// </summary>
        void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            OpenFileDialog openFileDlg = null;
            string tstr = null;

            // A double-click on the column header row has index -1 and is ignored.
            if (e.RowIndex < 0)
                return;
            // The Min text of the clicked row decides which dialog, if any, opens.
            tstr = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Min"].Value.ToString();

            if (tstr == "xml")
            {
                // UPDATE is enabled before the dialog opens, so cancelling still leaves it
                // enabled.
                this.button_Update.Enabled = true;

                openFileDlg = new OpenFileDialog();
                openFileDlg.InitialDirectory = Module1.GetCurrentPath();
                openFileDlg.Title = "Load Configuration file";
                openFileDlg.Filter = "XMLS files (*.xmls)|*.xmls|XML files (*.xml)|*.xml";

                DialogResult dr = openFileDlg.ShowDialog();
                // After the modal dialog closes, this form is brought forward and pending window
                // messages are processed.
                this.BringToFront();
                Application.DoEvents();

                if (dr == DialogResult.OK)
                {
                    // The full path of the chosen file replaces the Value cell.
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = openFileDlg.FileName;
                    this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
                }
                // The dialog is disposed after either result.
                openFileDlg.Dispose();
            }
            else if (tstr == "bin")
            {
                // Firmware rows accept only .bin files.
                this.button_Update.Enabled = true;

                openFileDlg = new OpenFileDialog();
                openFileDlg.InitialDirectory = Module1.GetCurrentPath();
                openFileDlg.Title = "Load Firmware file";
                openFileDlg.Filter = "BIN files (*.bin)|*.bin";

                DialogResult dr = openFileDlg.ShowDialog();
                this.BringToFront();
                Application.DoEvents();

                if (dr == DialogResult.OK)
                {
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = openFileDlg.FileName;
                    this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
                }
                openFileDlg.Dispose();
            }
            else if (tstr == "txt")
            {
                // PanelShift input rows accept only .txt files.
                this.button_Update.Enabled = true;

                openFileDlg = new OpenFileDialog();
                openFileDlg.InitialDirectory = Module1.GetCurrentPath();
                openFileDlg.Title = "Load PanelShift input file";
                openFileDlg.Filter = "TXT files (*.txt)|*.txt";

                DialogResult dr = openFileDlg.ShowDialog();
                this.BringToFront();
                Application.DoEvents();

                if (dr == DialogResult.OK)
                {
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = openFileDlg.FileName;
                    this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
                }
                openFileDlg.Dispose();
            }
        }

        /// <summary>
        /// Runs when a Value edit ends: the row's Min and Max text select a kind of value, the text
        /// is normalized or clamped to that range, written back in canonical form, and UPDATE is
        /// enabled.
        /// </summary>
        void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            string val_Max;
            string val_Min;
            string val_Str = null;
            string str1 = null;

            // All three cells are read as text; Min and Max come from getItemDetail and are never
            // edited.
            val_Str = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value.ToString();
            val_Min = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Min"].Value.ToString();
            val_Max = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Max"].Value.ToString();

            // Boolean rows have Min "False" or Max "True". Case-insensitive "false" or "f", and
            // "0", give False; "true" or "t", and "1", give True; any other text gives False.
            // Example: "T" becomes "True" and "yes" becomes "False".
            if (val_Min == "False" || val_Max == "True")
            {
                this.button_Update.Enabled = true;

                if (val_Str.ToLower() == "false" || val_Str.ToLower() == "f" || val_Str == "0")
                {
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = "False";
                }
                else if (val_Str.ToLower() == "true" || val_Str.ToLower() == "t" || val_Str == "1")
                {
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = "True";
                }
                else
                {
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = "False";
                }

                this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
            }
            else
            {
                int valInt = 0;
                double valDouble = 0.0;
                UInt32 valUInt = 0;
                UInt32 valUInt_Max = 0;
                UInt32 valUInt_Min = 0;
                int valInt_Max = 0;
                int valInt_Min = 0;
                double valDouble_Max = 0.0;
                double valDouble_Min = 0.0;

                // Hex rows have Max "FFFF" or "FFFFFFFF"; the value, Min and Max all go through
                // Module1.HexStr0x2Int, the value is clamped between them and written back as four
                // or eight uppercase hex digits.
                if (val_Max == "FFFF" || val_Max == "FFFFFFFF")
                {
                    this.button_Update.Enabled = true;

                    valUInt_Min = Module1.HexStr0x2Int(val_Min);
                    valUInt_Max = Module1.HexStr0x2Int(val_Max);
                    valUInt = Module1.HexStr0x2Int(val_Str);

                    // The value is compared with the maximum first and with the minimum only if it
                    // is not above it.
                    if (valUInt > valUInt_Max)
                    {
                        valUInt = valUInt_Max;
                    }
                    else if (valUInt < valUInt_Min)
                    {
                        valUInt = valUInt_Min;
                    }

                    // Four digits for FFFF rows and eight for FFFFFFFF rows; since the value is
                    // clamped to the maximum it fits.
                    if (val_Max == "FFFF")
                        str1 = valUInt.ToString("X4").ToUpper();
                    else
                        str1 = valUInt.ToString("X8").ToUpper();

                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = str1;
                    this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
                }
                else if ((val_Min.LastIndexOf(".00") >= 0) || (val_Max.LastIndexOf(".00") >= 0))
                {
                    this.button_Update.Enabled = true;

                    // Text that Module1.IsDouble rejects becomes 0.0 and is then clamped. Example:
                    // in a "1.00"-"16383.00" row, "abc" becomes "1.00" and "7.5" becomes "7.50".
                    if (Module1.IsDouble(val_Str))
                        valDouble = Convert.ToDouble(val_Str);
                    else
                        valDouble = 0.0;

                    valDouble_Min = Convert.ToDouble(val_Min);
                    valDouble_Max = Convert.ToDouble(val_Max);

                    if (valDouble < valDouble_Min)
                    {
                        valDouble = valDouble_Min;
                    }
                    else if (valDouble > valDouble_Max)
                    {
                        valDouble = valDouble_Max;
                    }

                    str1 = valDouble.ToString("F2");
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = str1;
                    this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
                }
                else if (val_Max != "xmls" && val_Max != "ZZZZZZZZ" && val_Max != "-" && val_Max != "FFFF" && val_Max != "FFFFFFFF" && val_Max.LastIndexOf(".00") < 0)
                {
                    this.button_Update.Enabled = true;

                    // Text that Module1.IsDigital rejects becomes 0 before clamping. Example:
                    // Sample Size ("1"-"32") turns "50" into "32", "0" into "1", and rejected text
                    // into "1".
                    if (Module1.IsDigital(val_Str))
                        valInt = Convert.ToInt32(val_Str);
                    else
                        valInt = 0;
                    // Min and Max must be plain decimal integers here; the guard above keeps file
                    // and hex markers out of this branch.
                    valInt_Min = Convert.ToInt32(val_Min);
                    valInt_Max = Convert.ToInt32(val_Max);

                    if (valInt < valInt_Min)
                    {
                        valInt = valInt_Min;
                    }
                    else if (valInt > valInt_Max)
                    {
                        valInt = valInt_Max;
                    }

                    str1 = valInt.ToString();
                    this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].Cells["Value"].Value = str1;
                    this.arrayDGV[this.tabControl1.SelectedIndex].RefreshEdit();
                }
                else if (val_Min == "xml" || val_Min == "bin" || val_Min == "txt" || val_Min == "00000000" || val_Min == "-")
                {
                    this.button_Update.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Rejects an empty Value: the row shows an error and cancelling keeps the cell in edit
        /// mode, so empty text is not committed; any other text clears the error.
        /// </summary>
        void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (String.IsNullOrEmpty(e.FormattedValue.ToString()))
            {
                this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].ErrorText = "Value must not be empty";

                // Cancel the event.
                e.Cancel = true;
            }
            else
            {
                this.arrayDGV[this.tabControl1.SelectedIndex].Rows[e.RowIndex].ErrorText = "";
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Rebuilds the parameter page for m_FocusItem: a single new tab titled with its type and
        /// name, the two common rows, then the rows for its getTestIndex code. Several branches
        /// clamp values for display, and some write defaults or fixed values back into the item
        /// just by showing it.
        /// </summary>
        void getItemDetail()
        {
            string enableFlag;
            int intValue, intValue1, idxValue;
            string textValue;
            string srcString = null;
            string srcName = null;
            string tempValue = null;
            string valueStr = null;
            string valueStr1 = null;
            int subStrStart, subStrLen;
            string[] stringArray;
            int index;
            string[] valArray;
            string[] barArray, ssdArray, scaArray, sdmArray, sglArray;
            double valDouble, maxDouble;
            TabPage tp = null;

            try
            {
                // The tab title joins type and name, for example "DrawBar / Draw Test".
                srcString = this.m_FocusItem.getXmlTestType();
                srcName = this.m_FocusItem.getXmlTestName();
                textValue = srcString;
                textValue += " / ";
                textValue += srcName;

                //-------------
                this.arrayDGV = null;
                // The grid array is replaced before the pages are disposed, so setItemDetail
                // builds a new grid for the new page.
                this.arrayDGV = new DataGridView[10]; // 10=TabPage.MaxCount
                this.ClearTabPages();

                try
                {
                    // ClearTabPages has just removed every page, so no page with this name exists
                    // and SelectTab throws ArgumentNullException, which the catch below handles by
                    // creating the page.
                    this.tabControl1.SelectTab(textValue);
                }
                catch (System.ArgumentNullException)
                {
                    // The page name equals its title, which is what SelectTab looks up.
                    tp = new TabPage(textValue);
                    tp.Name = textValue;
                    // Each page gets its own font object, which ClearTabPages disposes together
                    // with the page.
                    tp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

                    this.tabControl1.Controls.Add(tp);
                    this.tabControl1.SelectTab(tp);
                }

                //--- CommonArgs
                if (this.m_FocusItem.getEnConsole())
                    enableFlag = "True";
                else
                    enableFlag = "False";
                // Every page starts with Enable Console as row 0 and Enable Log as row 1;
                // UpdateItemDetail reads those two indexes before any code-specific row.
                this.setItemDetail("Enable Console", enableFlag, "False", "True");

                if (this.m_FocusItem.getEnLog())
                    enableFlag = "True";
                else
                    enableFlag = "False";
                this.setItemDetail("Enable Log", enableFlag, "False", "True");

                //------------------
                if (this.getTestIndex(srcString, srcName) == 1000)
                {
                    // Code 1000 shows the high limit as vendor ID in row 2 and the low limit as
                    // product ID in row 3, both as four uppercase hex digits.
                    intValue = (int)(m_FocusItem.getHighLimit());
                    // The cast to UInt32 and format X4 give at least four hex digits. Example:
                    // 1234 shows as "04D2".
                    this.setItemDetail("Vendor ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0001", "FFFF");

                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("Product ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0000", "FFFF");
                }
                else if (this.getTestIndex(srcString, srcName) == 1001)
                {
                    // Code 1001 starts with the same two ID rows as code 1000.
                    intValue = (int)(m_FocusItem.getHighLimit());
                    this.setItemDetail("Vendor ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0001", "FFFF");

                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("Product ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0000", "FFFF");

                    // The string holds the debug product ID and the boot repeat count as decimal
                    // numbers separated by ';'. Example: "6699;3" shows "1A2B" and "3".
                    tempValue = m_FocusItem.getStrValue(); // debug PID;boot repeat
                    subStrLen = tempValue.Length;
                    stringArray = tempValue.Split(new Char[] {';'});
                    index = 0;

                    if (stringArray.Length > index)
                    {
                        if (stringArray[index].Length > 0)
                        {
                            // Convert.ToUInt32 throws on non-numeric text; only an empty field
                            // defaults to 0.
                            intValue = (Int32)Convert.ToUInt32(stringArray[index]);
                        }
                        else
                            intValue = 0;
                    }
                    else
                        intValue = 0;

                    if (stringArray.Length > (index+1))
                    {
                        if (stringArray[(index+1)].Length > 0)
                        {
                            intValue1 = (Int32)Convert.ToUInt32(stringArray[(index+1)]);
                        }
                        else
                            intValue1 = 0;
                    }
                    else
                        intValue1 = 0;

                    // An empty string is replaced in the item by "0000;0", and both rows show
                    // zero.
                    if (subStrLen <= 0)
                    {
                        intValue = 0;
                        intValue1 = 0;
                        m_FocusItem.setStrValue("0000;0");
                    }
                    this.setItemDetail("Product ID (DBG)(HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0000", "FFFF");
                    this.setItemDetail("Boot Repeat Time", intValue1.ToString(""), "0", "10");
                }
                else if (this.getTestIndex(srcString, srcName) == 2000)
                {
                    // The string holds four fields of eight characters: hardware ID, firmware ID,
                    // weight and height.
                    tempValue = m_FocusItem.getStrValue(); // HWID;SN;FW
                    subStrLen = tempValue.Length;

                    // A shorter string is padded on the right with '0' to 32 characters and
                    // written back into the item. Example: "" becomes 32 zeros, so both IDs show
                    // "00000000" and the weight field parses to 0 and is shown as 1.
                    if (subStrLen < 32)
                    {
                        tempValue = tempValue.PadRight(32, '0');
                        m_FocusItem.setStrValue(tempValue);
                    }

                    valueStr = tempValue.Substring(0, 8).ToUpper();
                    this.setItemDetail("Hardware ID (HEX)", valueStr, "00000000", "FFFFFFFF");
                    valueStr = tempValue.Substring(8, 8).ToUpper();
                    this.setItemDetail("Firmware ID (HEX)", valueStr, "00000000", "FFFFFFFF");

                    // Characters 16-23 go through Module1.HexStr0x2Int and are clamped to 1-127
                    // for display in decimal; UpdateItemDetail writes the value back as eight hex
                    // digits.
                    valueStr = tempValue.Substring(16, 8); // TP Weight
                    intValue = (int)Module1.HexStr0x2Int(valueStr);
                    if (intValue > 127)
                        intValue = 127;
                    else if (intValue < 1)
                        intValue = 1;
                    valueStr = ((UInt32)intValue).ToString();
                    intValue1 = 127;
                    valueStr1 = ((UInt32)intValue1).ToString();
                    this.setItemDetail("TP Weight", valueStr, "1", valueStr1);

                    // Characters 24-31 are handled the same way, clamped to 1-79.
                    valueStr = tempValue.Substring(24, 8); // TP Height
                    intValue = (int)Module1.HexStr0x2Int(valueStr);
                    if (intValue > 79)
                        intValue = 79;
                    else if (intValue < 1)
                        intValue = 1;
                    valueStr = ((UInt32)intValue).ToString();
                    intValue1 = 79;
                    valueStr1 = ((UInt32)intValue1).ToString();
                    this.setItemDetail("TP Height", valueStr, "1", valueStr1);
                }
                else if (this.getTestIndex(srcString, srcName) == 2002)
                {
                    // Code 2002 shows only its low limit, as four uppercase hex digits.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("AUTOCAL_GEN_CONF (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0000", "FFFF");
                }
                else if (this.getTestIndex(srcString, srcName) == 3000 || this.getTestIndex(srcString, srcName) == 3001
                    || this.getTestIndex(srcString, srcName) == 3100 || this.getTestIndex(srcString, srcName) == 3101
                    || this.getTestIndex(srcString, srcName) == 3200 || this.getTestIndex(srcString, srcName) == 3201)
                {
                    // Codes 3000, 3001, 3100, 3101, 3200 and 3201 clamp both limits to 0-65535;
                    // the first four of those labelled below show Low and High Limit, while 3100
                    // and 3101 show CD and CS Limit.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 65535)
                        intValue = 65535;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    if (this.getTestIndex(srcString, srcName) == 3000 || this.getTestIndex(srcString, srcName) == 3001
                     || this.getTestIndex(srcString, srcName) == 3200 || this.getTestIndex(srcString, srcName) == 3201)
                        this.setItemDetail("Low Limit", valueStr, "0", "65535");
                    else
                        this.setItemDetail("CD Limit", valueStr, "0", "65535");

                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 65535)
                        intValue = 65535;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    if (this.getTestIndex(srcString, srcName) == 3000 || this.getTestIndex(srcString, srcName) == 3001
                     || this.getTestIndex(srcString, srcName) == 3200 || this.getTestIndex(srcString, srcName) == 3201)
                        this.setItemDetail("High Limit", valueStr, "0", "65535");
                    else
                        this.setItemDetail("CS Limit", valueStr, "0", "65535");

                    //--------------
                    tempValue = m_FocusItem.getStrValue(); // "sample_size;channel_mode;show_result;"

                    // The string holds sample size, channel mode and the show flag separated by
                    // ';'; each field that is missing or fails int.TryParse counts as 0.
                    subStrLen = tempValue.Length;

                    ssdArray = tempValue.Split(new Char[] {';'});
                    if (ssdArray.Length > 0)
                    {
                        if (!int.TryParse(ssdArray[0], out intValue))
                        {
                            intValue = 0;
                        }
                    }
                    else
                        intValue = 0;

                    if (ssdArray.Length > 1)
                    {
                        if (!int.TryParse(ssdArray[1], out intValue1))
                        {
                            intValue1 = 0;
                        }
                    }
                    else
                        intValue1 = 0;

                    if (ssdArray.Length > 2)
                    {
                        if (!int.TryParse(ssdArray[2], out idxValue))
                        {
                            idxValue = 0;
                        }
                    }
                    else
                        idxValue = 0;

                    // An empty string is replaced in the item by "0;0;0".
                    if (subStrLen <= 0)
                    {
                        intValue = 0;
                        intValue1 = 0;
                        idxValue = 0;
                        m_FocusItem.setStrValue("0;0;0");
                    }                    
                    //---
                    if (intValue < 1)
                    {
                        // The sample size is shown clamped to 1-32, so a stored 0 displays as 1.
                        // Example: "0;1;1" shows 1, "1" and "True".
                        intValue = 1;
                    }
                    else if (intValue > 32)
                        intValue = 32;
                    valueStr = ((UInt32)intValue).ToString(); // Sample Size
                    this.setItemDetail("Sample Size", valueStr, "1", "32");
                    //---
                    if (intValue1 > 0)
                        valueStr = "1";
                    else
                        valueStr = "0";
                    // Any positive channel mode shows as 1, anything else as 0.
                    this.setItemDetail("Channel Mode (0:IC, 1:TP)", valueStr, "0", "1");
                    //---
                    if (idxValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Show Result Matrix", valueStr, "False", "True");
                }
                else if (this.getTestIndex(srcString, srcName) == 4000
                      || this.getTestIndex(srcString, srcName) == 4100)
                {
                    // Codes 4000 and 4100 show the low limit clamped to 0-65535 and the channel
                    // mode from the string.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 65535)
                        intValue = 65535;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("Low Limit", valueStr, "0", "65535");
                    
                    tempValue = m_FocusItem.getStrValue(); // "chmode"
                    // Convert.ToInt32 throws on non-numeric text; only an empty string defaults to
                    // 0.
                    if (tempValue.Length > 0)
                        intValue = Convert.ToInt32(tempValue);
                    else
                        intValue = 0;
                    if (intValue > 0)
                        valueStr = "1";
                    else
                        valueStr = "0";
                    this.setItemDetail("Channel Mode (0:IC, 1:TP)", valueStr, "0", "1");
                }
                else if (this.getTestIndex(srcString, srcName) == 4001 || this.getTestIndex(srcString, srcName) == 4101)
                {
                    // Codes 4001 and 4101 show the high limit instead of the low limit, with the
                    // same channel mode row.
                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 65535)
                        intValue = 65535;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("High Limit", valueStr, "0", "65535");

                    tempValue = m_FocusItem.getStrValue(); // "chmode"
                    if (tempValue.Length > 0)
                        intValue = Convert.ToInt32(tempValue);
                    else
                        intValue = 0;
                    if (intValue > 0)
                        valueStr = "1";
                    else
                        valueStr = "0";
                    this.setItemDetail("Channel Mode (0:IC, 1:TP)", valueStr, "0", "1");
                }
                else if (this.getTestIndex(srcString, srcName) == 5000)
                {
                    // Code 5000 shows its low limit clamped to 0-2 and the XML(S) file path.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 2) // 0:None, 1:Reboot DUT, 2:Restore Pflash(+Reboot DUT)
                        intValue = 2;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("0:N/A, 1:Reboot DUT, 2:Restore PFlash", valueStr, "0", "2");

                    tempValue = m_FocusItem.getStrValue(); // XML(S) File
                    // An empty file string is replaced in the item by "0".
                    if (tempValue.Length <= 0)
                    { 
                        tempValue = "0";
                        m_FocusItem.setStrValue(tempValue);
                    }
                    // Min "xml" makes a double-click open the XML dialog, and Max "xmls" sends
                    // edits to the accept-as-typed branch of dataGridView_CellEndEdit.
                    this.setItemDetail("XML(S) File", tempValue, "xml", "xmls");
                }
                else if (this.getTestIndex(srcString, srcName) == 5001)
                {
                    // Code 5001 turns each limit into a flag: any positive value shows True.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Bypass Calib Data", valueStr, "False", "True");

                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Bypass AUTOCAL_GEN_CONF", valueStr, "False", "True");

                    tempValue = m_FocusItem.getStrValue(); // XML(S) File
                    if (tempValue.Length <= 0)
                    { 
                        tempValue = "0";
                        m_FocusItem.setStrValue(tempValue);
                    }
                    this.setItemDetail("XML(S) File", tempValue, "xml", "xmls");
                }
                else if (this.getTestIndex(srcString, srcName) == 6000)
                {
                    // Code 6000 shows the low limit as a flag, the high limit clamped to 0-2, and
                    // the firmware file path.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Reboot DUT", valueStr, "False", "True");

                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 2) // 0:None, 1:N/A, 2:Reboot DUT
                        intValue = 2;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("Restore PFlash (2:Reboot DUT)", valueStr, "0", "2");

                    tempValue = m_FocusItem.getStrValue(); // BIN File
                    if (tempValue.Length <= 0)
                    { 
                        tempValue = "0";
                        m_FocusItem.setStrValue(tempValue);
                    }
                    // Min "bin" opens the firmware dialog on double-click; Max "-" keeps typed
                    // text as is.
                    this.setItemDetail("BIN File", tempValue, "bin", "-");
                }
                else if (this.getTestIndex(srcString, srcName) == 6001)
                {
                    // Code 6001 shows only the firmware file path, with the same empty-string
                    // default as code 6000.
                    tempValue = m_FocusItem.getStrValue(); // BIN File
                    if (tempValue.Length <= 0)
                    { 
                        tempValue = "0";
                        m_FocusItem.setStrValue(tempValue);
                    }
                    this.setItemDetail("BIN File", tempValue, "bin", "-");
                }
                else if (this.getTestIndex(srcString, srcName) == 7000)
                {
                    // Code 7000 shows the finger count clamped to 1-10 and the test time clamped
                    // to 1-300 seconds.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 10)
                        intValue = 10;
                    else if (intValue < 1)
                        intValue = 1;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("Test Finger", valueStr, "1", "10");

                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 300)
                        intValue = 300;
                    else if (intValue < 1)
                        intValue = 1;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("Test Time(sec)", valueStr, "1", "300"); // 1 up to 300 sec ...

                    tempValue = m_FocusItem.getStrValue(); // "draw_bar_mode;free_test;thickness;"

                    subStrLen = tempValue.Length;

                    // Each of the three fields that is missing or fails int.TryParse counts as 0.
                    barArray = tempValue.Split(new Char[] {';'});
                    if (barArray.Length > 0)
                    {
                        if (!int.TryParse(barArray[0], out intValue))
                        {
                            intValue = 0;
                        }
                    }
                    else
                        intValue = 0;

                    if (barArray.Length > 1)
                    {
                        if (!int.TryParse(barArray[1], out intValue1))
                        {
                            intValue1 = 0;
                        }
                    }
                    else
                        intValue1 = 0;

                    if (barArray.Length > 2)
                    {
                        if (!int.TryParse(barArray[2], out idxValue))
                        {
                            idxValue = 0;
                        }
                    }
                    else
                        idxValue = 0;

                    // An empty string is replaced in the item by "0;0;3", giving a thickness of 3.
                    if (subStrLen <= 0)
                    {
                        intValue = 0;
                        intValue1 = 0;
                        idxValue = 3;
                        m_FocusItem.setStrValue("0;0;3");
                    }                    
                    //---
                    if (intValue > 0)
                        valueStr = "1";
                    else
                        valueStr = "0";
                    this.setItemDetail("Draw Type (0:Dot, 1:Paint)", valueStr, "0", "1");
                    //---
                    if (intValue1 > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Free Test", valueStr, "False", "True");
                    //---
                    if (idxValue <= 0)
                        idxValue = 1;
                    else if (idxValue > 100) // 1~100
                        idxValue = 100;                    
                    // Thickness is shown clamped to 1-100, so a stored 0 displays as 1.
                    valueStr = ((UInt32)idxValue).ToString();
                    this.setItemDetail("Thickness", valueStr, "1", "100");
                }
                else if (this.getTestIndex(srcString, srcName) == 8000)
                {
                    // Code 8000 shows vendor and product IDs like code 1000, but both rows use
                    // 0001 as their minimum.
                    intValue = (int)(m_FocusItem.getHighLimit());
                    this.setItemDetail("Vendor ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0001", "FFFF");

                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("Product ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0001", "FFFF");
                
                    tempValue = m_FocusItem.getStrValue(); // "reboot;"
                    // The whole string must parse as one integer; a positive value shows Reboot
                    // DUT as True, and UpdateItemDetail writes back "1" or "0".
                    if (!int.TryParse(tempValue, out intValue))
                    {
                        intValue = 0;
                    }

                    if (intValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Reboot DUT", valueStr, "False", "True");
                }
                else if (this.getTestIndex(srcString, srcName) == 8001)
                {
                    // Code 8001 shows only the two ID rows.
                    intValue = (int)(m_FocusItem.getHighLimit());
                    this.setItemDetail("Vendor ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0001", "FFFF");

                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("Product ID (HEX)", ((UInt32)intValue).ToString("X4").ToUpper(), "0001", "FFFF");
                }
                else if (this.getTestIndex(srcString, srcName) == 9000)
                {
                    // Code 9000 turns each limit into a flag: any positive value shows True.
                    if (m_FocusItem.getLowLimit() > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Ctrl AUTOCAL_GEN_CONF", valueStr, "False", "True");

                    if (m_FocusItem.getHighLimit() > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Feedback To 0x060C", valueStr, "False", "True");
                }
                else if (this.getTestIndex(srcString, srcName) == 9002)
                {
                    // Code 9002 shows the low limit without clamping here;
                    // dataGridView_CellEndEdit clamps it to 0-2 once it is edited.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("Show Type(0:X/Y, 1:Calib, 2:X/Y/Calib)", intValue.ToString(), "0", "2");
                }
                else if (this.getTestIndex(srcString, srcName) == 9001)
                {
                    // Code 9001 shows the low limit as a flag, the high limit as the sampling mode
                    // and the string as the display mode.
                    if (m_FocusItem.getLowLimit() > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Jet Color Display", valueStr, "False", "True");

                    valDouble = m_FocusItem.getHighLimit();
                    // The double is shown with its default text form, for example 1 as "1".
                    this.setItemDetail("Sampling (0:None, 1:Avg, 2:StdDev)", ( (valDouble) ).ToString(), "0", "2");

                    tempValue = m_FocusItem.getStrValue();
                    if (tempValue.Length <= 0)
                    {
                        tempValue = "0";
                        m_FocusItem.setStrValue(tempValue);
                    }
                    this.setItemDetail("Display (0:Absolute, 1:Relative)", tempValue, "0", "1");
                }
                else if (this.getTestIndex(srcString, srcName) == 9003)
                {
                    // Code 9003 shows the sampling mode in row 2 and five checks from the string
                    // in rows 3-7.
                    valDouble = m_FocusItem.getHighLimit();
                    this.setItemDetail("Sampling (0:None, 1:Avg, 2:StdDev)", valDouble.ToString(), "0", "2");
                    
                    tempValue = m_FocusItem.getStrValue();
                    subStrLen = tempValue.Length;
                    sglArray = tempValue.Split(new Char[] {';'});

                    // Each of the five fields shows "0" when missing or not an integer. Example:
                    // "5;100" shows timeout 5, maximum 100 and zero for the other three.
                    for (index = 0; index < 5; index++)
                    {
                        valueStr = "0";
                        if (sglArray.Length > index && int.TryParse(sglArray[index], out intValue))
                        {
                            idxValue = intValue;
                            valueStr = idxValue.ToString();
                        }

                        if (index == 0)
                            this.setItemDetail("Timeout Exit (0:Off)", valueStr, "0", "60");
                        else if (index == 1)
                            this.setItemDetail("Check Max. Value (0:Off)", valueStr, "0", "80000");
                        else if (index == 2)
                            this.setItemDetail("Check Min. Value (0:Off)", valueStr, "0", "80000");
                        else if (index == 3)
                            this.setItemDetail("Check Avg. Value (0:Off)", valueStr, "0", "80000");
                        else
                            this.setItemDetail("Check StdDev. Value (0:Off)", valueStr, "0", "80000");
                    }
                }
                else if (this.getTestIndex(srcString, srcName) == 9005)
                {
                    // "timeout;max;min;..."
                    tempValue = m_FocusItem.getStrValue();
                    subStrLen = tempValue.Length;
                    sglArray = tempValue.Split(new Char[] {';'});

                    // Code 9005 shows three fields from the string in rows 2-4, defaulting each to
                    // "0" like code 9003.
                    for (index = 0; index < 3; index++)
                    {
                        valueStr = "0";
                        if (sglArray.Length > index && int.TryParse(sglArray[index], out intValue))
                        {
                            idxValue = intValue;
                            valueStr = idxValue.ToString();
                        }

                        if (index == 0)
                            this.setItemDetail("Timeout Exit (0:Off)", valueStr, "0", "60");
                        else if (index == 1)
                            this.setItemDetail("Check Max. Value (0:Off)", valueStr, "0", "80000");
                        else
                            this.setItemDetail("Check Min. Value (0:Off)", valueStr, "0", "80000");
                    }
                }
                else if (this.getTestIndex(srcString, srcName) == 9004)
                {
                    // Code 9004 shows both limits as sizes with two decimals, for example 120 as
                    // "120.00"; the ".00" in the range makes edits go through the decimal branch.
                    maxDouble = m_FocusItem.getLowLimit();
                    this.setItemDetail("TP Size - Width(mm)", maxDouble.ToString("F2"), "1.00", "16383.00");

                    maxDouble = m_FocusItem.getHighLimit();
                    this.setItemDetail("TP Size - Height(mm)", maxDouble.ToString("F2"), "1.00", "16383.00");
                }
                else if (this.getTestIndex(srcString, srcName) == 9006)
                {
                    // Code 9006 shows the frame count, the data type and a free-text file title.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    this.setItemDetail("Frame Count", intValue.ToString(), "1", "16");

                    intValue = (int)(m_FocusItem.getHighLimit());
                    this.setItemDetail("Type (0:Raw, 1:Proc, 2:Ref)", intValue.ToString(), "0", "2");

                    tempValue = m_FocusItem.getStrValue();
                    if (tempValue.Length <= 0)
                    {
                        tempValue = "0";
                        m_FocusItem.setStrValue(tempValue);
                    }
                    // Min and Max "-" keep the title text as typed when edited.
                    this.setItemDetail("Title of File Name", tempValue, "-", "-");
                }
                else if (this.getTestIndex(srcString, srcName) == 1101)
                {
                    // Code 1101 shows both limits as millimetres with two decimals in the range
                    // -100.00 to 100.00.
                    maxDouble = m_FocusItem.getLowLimit();
                    this.setItemDetail("Low Limit(mm)", maxDouble.ToString("F2"), "-100.00", "100.00");
                    maxDouble = m_FocusItem.getHighLimit();
                    this.setItemDetail("Hight Limit(mm)", maxDouble.ToString("F2"), "-100.00", "100.00");

                    tempValue = m_FocusItem.getStrValue(); // "spot_mode;pre_time;"
                    subStrLen = tempValue.Length;
                    sdmArray = tempValue.Split(new Char[] {';'});

                    // Two integer fields follow: the spot mode (0-2) and the preparation time
                    // (0-100); each defaults to "0".
                    for (index = 0; index < 2; index++)
                    {
                        valueStr = "0";
                        if (sdmArray.Length > index && int.TryParse(sdmArray[index], out intValue))
                        {
                            idxValue = intValue;
                            valueStr = idxValue.ToString();
                        }

                        if (index == 0)
                            this.setItemDetail("Measure Spots(0:3, 1:5, 2:9)", valueStr, "0", "2");
                        else
                            this.setItemDetail("Prepare Time(sec)", valueStr, "0", "100");
                    }
                }
                else if (this.getTestIndex(srcString, srcName) == 1102)
                {
                    // Code 1102 shows the same two millimetre limits as code 1101.
                    maxDouble = m_FocusItem.getLowLimit();
                    this.setItemDetail("Low Limit(mm)", maxDouble.ToString("F2"), "-100.00", "100.00");
                    maxDouble = m_FocusItem.getHighLimit();
                    this.setItemDetail("Hight Limit(mm)", maxDouble.ToString("F2"), "-100.00", "100.00");

                    tempValue = m_FocusItem.getStrValue(); // PreTxtFile, ExpectH
                    subStrLen = tempValue.Length;
                    scaArray = tempValue.Split(new Char[] {';'});

                    for (index = 0; index < 2; index++)
                    {
                        valueStr = "0";

                        // Field 0 is shown as stored, as a file path; field 1 shows True only when
                        // it is exactly the integer 1.
                        if (scaArray.Length > index)
                        {
                            if (index == 0)
                            {
                                valueStr = scaArray[0];
                            }
                            else if ( int.TryParse(scaArray[index], out intValue))
                            {
                                idxValue = intValue;
                                valueStr = idxValue.ToString();
                            }
                        }

                        if (index == 0)
                            this.setItemDetail("Auto Load TXT File", valueStr, "txt", "-");
                        else
                        {
                            if (valueStr == "1")
                                valueStr1 = "True";
                            else
                                valueStr1 = "False";
                            this.setItemDetail("Sensor Edge Expansion 2mm", valueStr1, "False", "True");
                        }
                    }
                }
                else if (this.getTestIndex(srcString, srcName) == 1103)
                {
                    // Code 1103 shows one flag from the low limit; merely showing it resets the
                    // item's high limit to 0 and its string to "0".
                    if (m_FocusItem.getLowLimit() > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Sensor Edge Expansion 2mm", valueStr, "False", "True");

                    m_FocusItem.setHighLimit(0);
                    m_FocusItem.setStrValue("0");
                }
                else if (this.getTestIndex(srcString, srcName) == 2100)
                {
                    // Code 2100 shows the low limit clamped to 10-100 and the high limit clamped
                    // to 10-200, both as percentages.
                    intValue = (int)(m_FocusItem.getLowLimit());
                    if (intValue > 100)
                        intValue = 100;
                    else if (intValue < 10)
                        intValue = 10;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("Low Limit(%)", valueStr, "10", "100");

                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 200)
                        intValue = 200;
                    else if (intValue < 10)
                        intValue = 10;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("High Limit(%)", valueStr, "10", "200");

                    tempValue = m_FocusItem.getStrValue(); // "sample_size;channel_mode;show_result;sample_channel;save_data_to_log;"

                    subStrLen = tempValue.Length;

                    // Five fields separated by ';'; each that is missing or fails int.TryParse
                    // counts as 0.
                    valArray = tempValue.Split(new Char[] {';'});
                    if (valArray.Length > 0)
                    {
                        if (!int.TryParse(valArray[0], out intValue))
                        {
                            intValue = 0;
                        }
                    }
                    else
                        intValue = 0;

                    if (valArray.Length > 1)
                    {
                        if (!int.TryParse(valArray[1], out intValue1))
                        {
                            intValue1 = 0;
                        }
                    }
                    else
                        intValue1 = 0;

                    if (valArray.Length > 2)
                    {
                        if (!int.TryParse(valArray[2], out idxValue))
                        {
                            idxValue = 0;
                        }
                    }
                    else
                        idxValue = 0;

                    if (valArray.Length > 3)
                    {
                        if (!int.TryParse(valArray[3], out subStrStart))
                        {
                            subStrStart = 0;
                        }
                    }
                    else
                        subStrStart = 0;

                    if (valArray.Length > 4)
                    {
                        if (!int.TryParse(valArray[4], out index))
                        {
                            index = 0;
                        }
                    }
                    else
                        index = 0;

                    // An empty string is replaced in the item by "0;0;0;90;0".
                    if (subStrLen <= 0)
                    {
                        intValue = 0;
                        intValue1 = 0;
                        idxValue = 0;
                        subStrStart = 0;
                        index = 0;
                        m_FocusItem.setStrValue("0;0;0;90;0");
                    }                    
                    //---
                    if (intValue < 1)
                        intValue = 1;
                    else if (intValue > 32)
                        intValue = 32;
                    // Sample size is clamped to 1-32 for display, as for the open-short codes.
                    valueStr = ((UInt32)intValue).ToString(); // Sample Size
                    this.setItemDetail("Sample Size", valueStr, "1", "32");
                    //---
                    if (intValue1 > 0)
                        valueStr = "1";
                    else
                        valueStr = "0";
                    this.setItemDetail("Channel Mode (0:IC, 1:TP)", valueStr, "0", "1");
                    //---
                    if (idxValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Show Result Matrix", valueStr, "False", "True");
                    //---
                    if (subStrStart < 10)
                        subStrStart = 90;
                    else if (subStrStart > 100)
                        subStrStart = 100;                    
                    // A sample channel below 10, including a missing field, shows as 90, and above
                    // 100 shows as 100. Example: "4;1;0;50;1" shows 4, "1", False, 50 and True.
                    valueStr = ((UInt32)subStrStart).ToString();
                    this.setItemDetail("Sample Channel(%)", valueStr, "10", "100");
                    //---
                    if (index > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Save Data to Log", valueStr, "False", "True");
                }
                else if (this.getTestIndex(srcString, srcName) == 2101)
                {
                    // Code 2101 resets the item's low limit to 0 when shown; only the high limit
                    // row is displayed.
                    m_FocusItem.setLowLimit(0);

                    intValue = (int)(m_FocusItem.getHighLimit());
                    if (intValue > 65535)
                        intValue = 65535;
                    else if (intValue < 0)
                        intValue = 0;
                    valueStr = ((UInt32)intValue).ToString();
                    this.setItemDetail("High Limit", valueStr, "0", "65535");

                    tempValue = m_FocusItem.getStrValue(); // "sample_size;channel_mode;show_result;save_data_to_log;"

                    subStrLen = tempValue.Length;

                    // Four fields separated by ';'; each that is missing or fails int.TryParse
                    // counts as 0.
                    valArray = tempValue.Split(new Char[] {';'});
                    if (valArray.Length > 0)
                    {
                        if (!int.TryParse(valArray[0], out intValue))
                        {
                            intValue = 0;
                        }
                    }
                    else
                        intValue = 0;

                    if (valArray.Length > 1)
                    {
                        if (!int.TryParse(valArray[1], out intValue1))
                        {
                            intValue1 = 0;
                        }
                    }
                    else
                        intValue1 = 0;

                    if (valArray.Length > 2)
                    {
                        if (!int.TryParse(valArray[2], out idxValue))
                        {
                            idxValue = 0;
                        }
                    }
                    else
                        idxValue = 0;

                    if (valArray.Length > 3)
                    {
                        if (!int.TryParse(valArray[3], out subStrStart))
                        {
                            subStrStart = 0;
                        }
                    }
                    else
                        subStrStart = 0;

                    // An empty string is replaced in the item by "1;0;0;0".
                    if (subStrLen <= 0)
                    {
                        intValue = 1;
                        intValue1 = 0;
                        idxValue = 0;
                        subStrStart = 0;
                        m_FocusItem.setStrValue("1;0;0;0");
                    }                    
                    //---
                    if (intValue < 1)
                        intValue = 1;
                    else if (intValue > 32)
                        intValue = 32;
                    valueStr = ((UInt32)intValue).ToString(); // Sample Size
                    this.setItemDetail("Sample Size", valueStr, "1", "32");
                    //---
                    if (intValue1 > 0)
                        valueStr = "1";
                    else
                        valueStr = "0";
                    this.setItemDetail("Channel Mode (0:IC, 1:TP)", valueStr, "0", "1");
                    //---
                    if (idxValue > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Show Result Matrix", valueStr, "False", "True");
                    //---
                    if (subStrStart > 0)
                        valueStr = "True";
                    else
                        valueStr = "False";
                    this.setItemDetail("Save Data to Log", valueStr, "False", "True");                    
                }
            }
            catch
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Maps an XML test type and name to the numeric code used by getItemDetail and
        /// UpdateItemDetail; an unknown type or name gives 0, which matches no branch, so only the
        /// two common rows are shown and written. The same name under different types gives
        /// different codes, for example "Open Short - Avg" gives 3000, 3100 or 3200.
        /// </summary>
        int getTestIndex(string TestType, string TestName)
        {
            int rt = 0;

            if (TestType == "ConnectDevice")
            {
                if (TestName == "Connect")
                    rt = 1000;
                else if (TestName == "Customer PID/VID")
                    rt = 1001;
                else if (TestName == "Reset Device")
                    rt = 1002;
            }
            else if (TestType == "DeviceInfo")
            {
                if (TestName == "Check FWID")
                    rt = 2000;
                else if (TestName == "Get HW/SN/FW")
                    rt = 2001;
                else if (TestName == "Check RefImg Status")
                    rt = 2002;
            }
            else if (TestType == "OpenShort")
            {
                if (TestName == "Open Short - Avg")
                    rt = 3000;
                else if (TestName == "Open Short - Std")
                    rt = 3001;
            }
            else if (TestType == "OpenShort_Adv")
            {
                if (TestName == "Open Short - Avg")
                    rt = 3100;
                else if (TestName == "Open Short - Std")
                    rt = 3101;
            }
            else if (TestType == "OpenShort_Cell")
            {
                if (TestName == "Open Short - Avg")
                    rt = 3200;
                else if (TestName == "Open Short - Std")
                    rt = 3201;
            }
            else if (TestType == "NoiseTest")
            {
                if (TestName == "ADC Level - Min")
                    rt = 4000;
                else if (TestName == "ADC Level - Max")
                    rt = 4001;
            }
            else if (TestType == "NoiseTest_Adv")
            {
                if (TestName == "ADC Level - Min")
                    rt = 4100;
                else if (TestName == "ADC Level - Max")
                    rt = 4101;
            }
            else if (TestType == "SetupConfig")
            {
                if (TestName == "Program Flash (XMLS)")
                    rt = 5000;
                else if (TestName == "Compare Flash (XMLS)")
                    rt = 5001;
            }
            else if (TestType == "ProgFlash")
            {
                if (TestName == "Program Firmware")
                    rt = 6000;
                else if (TestName == "Compare Firmware")
                    rt = 6001;
            }
            else if (TestType == "DrawBar")
            {
                if (TestName == "Draw Test")
                    rt = 7000;
            }
            else if (TestType == "SetupPIDVID")
            {
                if (TestName == "Program PID/VID")
                    rt = 8000;
                else if (TestName == "Compare PID/VID")
                    rt = 8001;
            }
            else if (TestType == "TouchPanel")
            {
                if (TestName == "Calibration")
                    rt = 9000;
                else if (TestName == "Show Touch Data")
                    rt = 9001;
                else if (TestName == "Get X/Y Value")
                    rt = 9002;
                else if (TestName == "Show Gaussian")
                    rt = 9003;
                else if (TestName == "DX/DY Manual")
                    rt = 9004;
                else if (TestName == "Show Ref Image")
                    rt = 9005;
                else if (TestName == "Save Raw Data")
                    rt = 9006;
            }
            else if (TestType == "PanelShift")
            {
                if (TestName == "Measure Spots")
                    rt = 1101;
                else if (TestName == "Measure Edge Corner")
                    rt = 1102;
                else if (TestName == "Inverse Edge Corner")
                    rt = 1103;
            }
            else if (TestType == "ShortCheck")
            {
                if (TestName == "Short Check - Std")
                    rt = 2100;
                else if (TestName == "Short Check - CD")
                    rt = 2101;
            }

            return rt;
        }

        /// <summary>
        /// Writes the grid back into m_FocusItem for its getTestIndex code, reading rows by fixed
        /// index in the order getItemDetail created them. Each branch also rewrites the item's test
        /// type, and most rewrite its name, from the code.
        /// </summary>
        void UpdateItemDetail() // DGV
        {
            string enableFlag;
            int intValue;
            string textValue;
            string srcString;
            string srcName;
            string cmpValue = null;
            string subValueStr = null;
            string valueStr = null;
            int index;
            double valDouble1;
            double valDouble2;

            //-------------------
            srcString = this.m_FocusItem.getXmlTestType();
            srcName = this.m_FocusItem.getXmlTestName();

            //--- CommonArgs
            enableFlag = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[0].Cells["Value"].Value.ToString();
            // Rows 0 and 1 are compared with the exact text "True", which dataGridView_CellEndEdit
            // produces for boolean rows.
            if (enableFlag == "True")
                this.m_FocusItem.setEnConsole(true);
            else
                this.m_FocusItem.setEnConsole(false);

            enableFlag = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[1].Cells["Value"].Value.ToString();
            if (enableFlag == "True")
                this.m_FocusItem.setEnLog(true);
            else
                this.m_FocusItem.setEnLog(false);

            //------
            if (this.getTestIndex(srcString, srcName) == 1000)
            {
                this.m_FocusItem.setTestType("ConnectDevice");
                this.m_FocusItem.setTestName("Connect");

                // Row 2 (vendor ID) goes to the high limit and row 3 (product ID) to the low
                // limit, mirroring how getItemDetail showed them.
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setLowLimit(intValue);

                this.m_FocusItem.setStrValue("0");
            }
            else if (this.getTestIndex(srcString, srcName) == 1001)
            { // PID/VID
                this.m_FocusItem.setTestType("ConnectDevice");
                this.m_FocusItem.setTestName("Customer PID/VID");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));

                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));

                this.m_FocusItem.setLowLimit(intValue);

                // Row 4 is hex text, but the number from Module1.HexStr0x2Int is stored in decimal
                // so getItemDetail can read it back with Convert.ToUInt32; row 5 is the boot
                // repeat count, and the two are joined with ';'.
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                cmpValue = intValue.ToString();

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                subValueStr = intValue.ToString();

                cmpValue += ";";
                cmpValue += subValueStr;
                this.m_FocusItem.setStrValue(cmpValue);
            }

            //------
            if (this.getTestIndex(srcString, srcName) == 1002)
            { // Reset  Device
                // Code 1002 has no rows beyond the common ones, so its limits and string are set
                // to zero.
                this.m_FocusItem.setTestType("ConnectDevice");
                this.m_FocusItem.setTestName("Reset Device");

                this.m_FocusItem.setLowLimit(0);
                this.m_FocusItem.setHighLimit(0);
                this.m_FocusItem.setStrValue("0");
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 2000)
            { // Check FWID
                this.m_FocusItem.setTestType("DeviceInfo");
                this.m_FocusItem.setTestName("Check FWID");

                // Each DeviceInfo code writes its own fixed sub type.
                this.m_FocusItem.setSubType(15);

                this.m_FocusItem.setLowLimit(0);
                this.m_FocusItem.setHighLimit(0);

                // Rows 2 and 3 are appended as typed hex text, then rows 4 and 5 are converted
                // from decimal to eight hex digits. Example: "12345678", "0000ABCD", 100 and 50
                // give "123456780000ABCD0000006400000032".
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                subValueStr = textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                subValueStr += textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                valueStr = ((UInt32)intValue).ToString("X8");
                subValueStr += valueStr;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                valueStr = ((UInt32)intValue).ToString("X8");
                subValueStr += valueStr;

                this.m_FocusItem.setStrValue(subValueStr);
            }
            else if (this.getTestIndex(srcString, srcName) == 2001)
            { // Get HW/SN/FW
                this.m_FocusItem.setTestType("DeviceInfo");
                this.m_FocusItem.setTestName("Get HW/SN/FW");

                // Code 2001 has no rows beyond the common ones; its limits and string are zeroed.
                this.m_FocusItem.setSubType(107);

                this.m_FocusItem.setLowLimit(0);
                this.m_FocusItem.setHighLimit(0);
                this.m_FocusItem.setStrValue("0");
            }
            else if (this.getTestIndex(srcString, srcName) == 2002)
            { // Check RefImg Status
                this.m_FocusItem.setTestType("DeviceInfo");
                this.m_FocusItem.setTestName("Check RefImg Status");

                this.m_FocusItem.setSubType(200);

                // Row 2 is hex text and becomes the low limit.
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setLowLimit(intValue);
                
                this.m_FocusItem.setHighLimit(0);
                this.m_FocusItem.setStrValue("0");
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 3000
                  || this.getTestIndex(srcString, srcName) == 3001
                  || this.getTestIndex(srcString, srcName) == 3100
                  || this.getTestIndex(srcString, srcName) == 3101
                  || this.getTestIndex(srcString,srcName) == 3200
                  || this.getTestIndex(srcString,srcName) == 3201)
            { // Open-Short
                // The type is chosen from the code's family and the name from whether it ends in 0
                // (Avg) or 1 (Std).
                if (this.getTestIndex(srcString,srcName) == 3000
                   || this.getTestIndex(srcString,srcName) == 3001)
                     this.m_FocusItem.setTestType("OpenShort");
                else if (this.getTestIndex(srcString,srcName) == 3100
                        || this.getTestIndex(srcString,srcName) == 3101)
                     this.m_FocusItem.setTestType("OpenShort_Adv");
                else
                     this.m_FocusItem.setTestType("OpenShort_Cell");

                if (this.getTestIndex(srcString,srcName) == 3000
                 || this.getTestIndex(srcString,srcName) == 3100
                 || this.getTestIndex(srcString,srcName) == 3200)
                    this.m_FocusItem.setTestName("Open Short - Avg");
                else if (this.getTestIndex(srcString,srcName) == 3001
                        || this.getTestIndex(srcString,srcName) == 3101
                        || this.getTestIndex(srcString,srcName) == 3201)
                    this.m_FocusItem.setTestName("Open Short - Std");

                // Rows 2 and 3 are decimal limits, rows 4 and 5 go into the string as typed and
                // row 6 becomes 1 or 0. Example: 8, 1 and True give "8;1;1".
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                cmpValue = textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                cmpValue += ";";
                cmpValue += textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                if (textValue == "True")
                {
                    cmpValue += ";1";
                }
                else
                {
                    cmpValue += ";0";
                }

                this.m_FocusItem.setStrValue(cmpValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 4000
                   || this.getTestIndex(srcString, srcName) == 4100)
            { // Noise - Min.
                // Codes 4000 and 4100 store row 2 as the low limit, zero the high limit and store
                // the channel mode text from row 3.
                if (this.getTestIndex(srcString, srcName) == 4000)
                    this.m_FocusItem.setTestType("NoiseTest");
                else
                    this.m_FocusItem.setTestType("NoiseTest_Adv");

                this.m_FocusItem.setTestName("ADC Level - Min");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                this.m_FocusItem.setHighLimit(0);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 4001
                   || this.getTestIndex(srcString, srcName) == 4101)
            { // Noise - Max.
                // Codes 4001 and 4101 zero the low limit and store row 2 as the high limit.
                if (this.getTestIndex(srcString, srcName) == 4001)
                    this.m_FocusItem.setTestType("NoiseTest");
                else
                    this.m_FocusItem.setTestType("NoiseTest_Adv");

                this.m_FocusItem.setTestName("ADC Level - Max");

                this.m_FocusItem.setLowLimit(0);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 5000)
            { // Program Flash
                // Code 5000 stores the mode as the low limit and the file path as the string.
                this.m_FocusItem.setTestType("SetupConfig");
                this.m_FocusItem.setTestName("Program Flash (XMLS)");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                this.m_FocusItem.setHighLimit(0);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 5001)
            { // Compare Flash
                // Code 5001 turns its two flags into 1 or 0 limits and stores the file path.
                this.m_FocusItem.setTestType("SetupConfig");
                this.m_FocusItem.setTestName("Compare Flash (XMLS)");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    intValue = 1;
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    intValue = 1;
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 6000)
            { // Program Firmware
                // Code 6000 stores the flag as the low limit, the restore mode as the high limit
                // and the firmware path as the string.
                this.m_FocusItem.setTestType("ProgFlash");
                this.m_FocusItem.setTestName("Program Firmware");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    intValue = 1;
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 6001)
            { // Compare Firmware
                // Code 6001 stores only the firmware path.
                this.m_FocusItem.setTestType("ProgFlash");
                this.m_FocusItem.setTestName("Compare Firmware");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 7000)
            { // Draw Bar
                // Code 7000 stores finger count and time as limits and joins draw type, free flag
                // and thickness. Example: "1", True and "5" give "1;1;5".
                this.m_FocusItem.setTestType("DrawBar");
                this.m_FocusItem.setTestName("Draw Test");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                cmpValue = textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (textValue == "True")
                {
                    cmpValue += ";1";
                }
                else
                {
                    cmpValue += ";0";
                }
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                cmpValue += ";"+textValue;

                this.m_FocusItem.setStrValue(cmpValue);
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 8000)
            { // Program PID/VID
                // Code 8000 stores the IDs like code 1000 and the reboot flag as "1" or "0".
                this.m_FocusItem.setTestType("SetupPIDVID");
                this.m_FocusItem.setTestName("Program PID/VID");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    this.m_FocusItem.setStrValue("1");
                else
                    this.m_FocusItem.setStrValue("0");
            }
            else if (this.getTestIndex(srcString, srcName) == 8001)
            { // Compare PID/VID
                // Code 8001 stores the IDs and sets the string to "0".
                this.m_FocusItem.setTestType("SetupPIDVID");
                this.m_FocusItem.setTestName("Compare PID/VID");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                intValue = (int)(Module1.HexStr0x2Int(textValue));
                this.m_FocusItem.setLowLimit(intValue);

                this.m_FocusItem.setStrValue("0");
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 9000)
            { // TouchPanel Calib
                // Code 9000 stores its two flags as limits of 1 or 0.
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("Calibration");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    this.m_FocusItem.setLowLimit(1);
                else
                    this.m_FocusItem.setLowLimit(0);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    this.m_FocusItem.setHighLimit(1);
                else
                    this.m_FocusItem.setHighLimit(0);

                this.m_FocusItem.setStrValue("0");
            }
            else if (this.getTestIndex(srcString, srcName) == 9001)
            { // TouchPanel Touch Data
                // Code 9001 stores the flag as the low limit, the sampling mode as the high limit
                // and the display mode text as the string.
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("Show Touch Data");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    this.m_FocusItem.setLowLimit(1);
                else
                    this.m_FocusItem.setLowLimit(0);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 9003)
            { // TouchPanel Gaussian
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("Show Gaussian");

                // Code 9003 fixes the low limit at 15, stores the sampling mode as the high limit
                // and joins rows 3-7. Example: "5;100;0;0;0".
                this.m_FocusItem.setLowLimit(15);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                intValue = 3;
                for(index=0; index<5; index++)
                {
                    textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[intValue].Cells["Value"].Value.ToString();
                    if (index == 0)
                        cmpValue = textValue;
                    else
                        cmpValue += ";" + textValue;
                    intValue +=1;
                }
                this.m_FocusItem.setStrValue(cmpValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 9005)
            { // TouchPanel SendRefImg
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("Show Ref Image");

                // Code 9005 fixes the low limit at 15 and the high limit at 1 and joins rows 2-4.
                this.m_FocusItem.setLowLimit(15);
                this.m_FocusItem.setHighLimit(1);

                intValue = 2;
                for(index=0; index<3; index++)
                {
                    textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[intValue].Cells["Value"].Value.ToString();
                    if (index == 0)
                        cmpValue = textValue;
                    else
                        cmpValue += ";" + textValue;
                    intValue +=1;
                }
                this.m_FocusItem.setStrValue(cmpValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 9002)
            { // TouchPanel Get X/Y
                // Code 9002 stores only the show type, as the low limit.
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("Get X/Y Value");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                this.m_FocusItem.setHighLimit(0);

                this.m_FocusItem.setStrValue("0");
            }
            else if (this.getTestIndex(srcString, srcName) == 9004)
            { // TouchPanel DX DY Manual
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("DX/DY Manual");

                // Code 9004 stores both sizes as doubles; an empty cell would give 1.
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    valDouble1 = Convert.ToDouble(textValue);
                else
                    valDouble1 = 1;
                this.m_FocusItem.setLowLimit(valDouble1);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    valDouble2 = Convert.ToDouble(textValue);
                else
                    valDouble2 = 1;
                this.m_FocusItem.setHighLimit(valDouble2);

                this.m_FocusItem.setStrValue("0");
            }
            else if (this.getTestIndex(srcString, srcName) == 9006)
            { // TouchPanel SaveRawData
                this.m_FocusItem.setTestType("TouchPanel");
                this.m_FocusItem.setTestName("Save Raw Data");

                // Code 9006 stores frame count and type as limits, with 1 for an empty frame
                // count, and the title as the string.
                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 1;
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                this.m_FocusItem.setStrValue(textValue);
            }
            //------
            else if (this.getTestIndex(srcString, srcName) == 1101)
            { // PanelShift Measure Spots
                // Code 1101 stores the two millimetre limits as doubles and joins rows 4 and 5.
                this.m_FocusItem.setTestType("PanelShift");
                this.m_FocusItem.setTestName("Measure Spots");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    valDouble1 = Convert.ToDouble(textValue);
                else
                    valDouble1 = 1;
                this.m_FocusItem.setLowLimit(valDouble1);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    valDouble2 = Convert.ToDouble(textValue);
                else
                    valDouble2 = 1;
                this.m_FocusItem.setHighLimit(valDouble2);

                intValue = 4;
                for(index=0; index<2; index++)
                {
                    textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[intValue].Cells["Value"].Value.ToString();
                    if (index == 0)
                        cmpValue = textValue;
                    else
                        cmpValue += ";" + textValue;
                    intValue +=1;
                }
                this.m_FocusItem.setStrValue(cmpValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 1102)
            { // PanelShift Measure Edge Corner
                this.m_FocusItem.setTestType("PanelShift");
                this.m_FocusItem.setTestName("Measure Edge Corner");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    valDouble1 = Convert.ToDouble(textValue);
                else
                    valDouble1 = 1;
                this.m_FocusItem.setLowLimit(valDouble1);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    valDouble2 = Convert.ToDouble(textValue);
                else
                    valDouble2 = 1;
                this.m_FocusItem.setHighLimit(valDouble2);

                // Code 1102 keeps the path from row 4 as typed and appends 1 or 0 for the row 5
                // flag.
                intValue = 4;
                for(index=0; index<2; index++)
                {
                    if (index == 0)
                        cmpValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[intValue].Cells["Value"].Value.ToString();
                    else
                    {
                        textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[intValue].Cells["Value"].Value.ToString();
                        if (textValue == "True")
                        {
                            cmpValue += ";1";
                        }
                        else
                        {
                            cmpValue += ";0";
                        }
                    }
                    intValue +=1;
                }
                this.m_FocusItem.setStrValue(cmpValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 1103)
            {
                // Code 1103 stores its flag as the low limit and zeroes the rest.
                this.m_FocusItem.setTestType("PanelShift");
                this.m_FocusItem.setTestName("Inverse Edge Corner");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue == "True")
                    this.m_FocusItem.setLowLimit(1);
                else
                    this.m_FocusItem.setLowLimit(0);

                this.m_FocusItem.setHighLimit(0);
                this.m_FocusItem.setStrValue("0");
           }
            else if (this.getTestIndex(srcString, srcName) == 2100)
            {
                // For code 2100 only the type is rewritten; the test name is left as it was.
                this.m_FocusItem.setTestType("ShortCheck");

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setLowLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                cmpValue = textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                cmpValue += ";";
                cmpValue += textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                if (textValue == "True")
                {
                    cmpValue += ";1";
                }
                else
                {
                    cmpValue += ";0";
                }

                // Row 7 is the sample channel; an empty cell gives 90, the same default
                // getItemDetail shows.
                textValue =  this.arrayDGV[this.tabControl1.SelectedIndex].Rows[7].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 90;
                subValueStr = intValue.ToString();
                cmpValue += ";";
                cmpValue += subValueStr;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[8].Cells["Value"].Value.ToString();
                if (textValue == "True")
                {
                    cmpValue += ";1";
                }
                else
                {
                    cmpValue += ";0";
                }

                this.m_FocusItem.setStrValue(cmpValue);
            }
            else if (this.getTestIndex(srcString, srcName) == 2101)
            {
                // Code 2101 zeroes the low limit, stores row 2 as the high limit and joins rows
                // 3-6.
                this.m_FocusItem.setTestType("ShortCheck");

                this.m_FocusItem.setLowLimit(0);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[2].Cells["Value"].Value.ToString();
                if (textValue.Length > 0)
                    intValue = Convert.ToInt32(textValue);
                else
                    intValue = 0;
                this.m_FocusItem.setHighLimit(intValue);

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[3].Cells["Value"].Value.ToString();
                cmpValue = textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[4].Cells["Value"].Value.ToString();
                cmpValue += ";";
                cmpValue += textValue;

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[5].Cells["Value"].Value.ToString();
                if (textValue == "True")
                {
                    cmpValue += ";1";
                }
                else
                {
                    cmpValue += ";0";
                }

                textValue = this.arrayDGV[this.tabControl1.SelectedIndex].Rows[6].Cells["Value"].Value.ToString();
                if (textValue == "True")
                {
                    cmpValue += ";1";
                }
                else
                {
                    cmpValue += ";0";
                }

                this.m_FocusItem.setStrValue(cmpValue);
            }
        }

        /// <summary>
        /// Writes the grid back, then disables UPDATE so the selection can move to another row
        /// without the pending-edit prompt.
        /// </summary>
        void button_Update_Click(object sender, EventArgs e)
        {
            this.UpdateItemDetail();
            this.button_Update.Enabled = false;
        }


        /// <summary>
        /// Sets a global flag in Module1 once this window has closed.
        /// </summary>
        void PTool_Params_FormClosed(object sender, FormClosedEventArgs e)
        {
            Module1.g_UpdateConfig = true;
        }

        /// <summary>
        /// Closing is refused while any of NEW, OPEN, SAVE or SAVE AS is disabled.
        /// </summary>
        void PTool_Params_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this.button_save.Enabled || !this.button_saveas.Enabled
             || !this.button_new.Enabled || !this.button_open.Enabled)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Releases designer components on an explicit dispose, then calls the base Dispose; the
        /// finally block makes the base call run even when Cleanup throws.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    this.Cleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
