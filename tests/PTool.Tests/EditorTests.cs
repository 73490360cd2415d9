/*
 * Drives the PTool_Params editor the way a user does, by setting its private grids and list views
 * and invoking its private click handlers by reflection. Modal dialogs that would block the test
 * thread are answered by Windows Forms timers, which tick inside each dialog's message loop. The
 * tests build a program, edit, reorder, delete, save and reopen it, and check that Insert is gated
 * by the password. A program's state is compared as text through Describe.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriteFen;
using ct_device;
using testprogram;
using testprogram.testitem;
using Xunit;

namespace PTool.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// An empty file name presets a new, empty program. Show creates the window, so the
        /// handlers called later find their controls.
        /// </summary>
        private static PTool_Params Editor(SelsatiaDevice p_Device, string p_File)
        {
            PTool_Params editor = new PTool_Params(p_Device, new RichTextBox(), new ProgressBar());
            editor.Preset(p_File);
            editor.Show();
            return editor;
        }

        // Answers the editor's password dialog with p_Password while the returned timer runs.
        private static Timer AnswerPassword(string p_Password)
        {
            // The timer is started before the dialog opens, because the call that shows the dialog
            // does not return until the dialog closes, and only the timer can act meanwhile.
            Timer answer = new Timer { Interval = 200 };
            answer.Tick += (sender, e) =>
            {
                // OpenForms is copied first, because closing a form while enumerating the live
                // collection would change it underneath the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form is PasswordForm)
                    {
                        Bench.Field<TextBox>(form, "textBox_password").Text = p_Password;
                        Bench.Field<Button>(form, "button_ok").PerformClick();
                    }
                    else if (form.GetType().Name == "MessageBoxForm")
                        form.Close();
                }
            };
            answer.Start();
            return answer;
        }

        // Inserts entry p_Entry of the item list as the user does: Insert Item, the entry, Insert; the list closes.
        private static void Insert(PTool_Params p_Editor, int p_Entry)
        {
            Timer answer = AnswerPassword("ptoolpsw");
            Bench.Call(p_Editor, "button_addItem_Click", null, EventArgs.Empty);
            // The timer is stopped as soon as the handler returns, so it cannot answer a later
            // dialog of the test.
            answer.Stop();
            PTool_ItemList list = Bench.Field<PTool_ItemList>(p_Editor, "PTool_ItemList_wnd");
            Bench.Field<ListBox>(list, "listBox1").SelectedIndex = p_Entry;
            Bench.Field<Button>(list, "button_add").PerformClick();
            // DoEvents processes the messages posted by the click, so the list has closed and the
            // editor rows are updated before the next step reads them.
            Application.DoEvents();
        }

        private static void Select(PTool_Params p_Editor, int p_Row)
        {
            Bench.Field<ListView>(p_Editor, "listView1").Items[p_Row].Selected = true;
        }

        private static string Describe(TestProgram p_Program)
        {
            // Each item becomes type/name/subtype/low/high/string value/log flag, and items are
            // joined with "|". Two programs describe alike only if they hold the same items in the
            // same order.
            return string.Join("|", p_Program.getTestList().Select(i => i.getXmlTestType() + "/" + i.getTestName() + "/" + i.SubType + "/" + i.LowLimit + "/" + i.HighLimit + "/" + i.StrValue + "/" + i.enLog));
        }

        [Fact]
        public void ProgramBuiltInTheEditorIsSavedAndReopenedUnchanged()
        {
            SelsatiaDevice device = Bench.Connect();
            string file = Path.Combine(Path.GetTempPath(), "editor_test.ptp");
            PTool_Params editor = Editor(device, "");
            TestProgram program = Bench.Field<TestProgram>(editor, "m_TestProgram");
            // Entries 0, 8 and 23 of the item list give the three rows asserted next, in insertion
            // order.
            Insert(editor, 0);
            Insert(editor, 8);
            Insert(editor, 23);
            string rows = string.Join("|", Bench.Field<ListView>(editor, "listView1").Items.Cast<ListViewItem>().Select(row => row.SubItems[1].Text + "/" + row.SubItems[2].Text));
            Assert.Equal("SetupPIDVID/Program PID/VID|OpenShort/Open Short - Avg|ConnectDevice/Connect", rows);

            Select(editor, 1);
            DataGridView grid = Bench.Field<DataGridView[]>(editor, "arrayDGV")[0];
            // Rows 1 to 4 of the open-short grid are the log flag, low limit, high limit and
            // string value. The string value "4" comes back as "4;0;0" in the description below.
            grid.Rows[1].Cells["Value"].Value = "False";
            grid.Rows[2].Cells["Value"].Value = "2500";
            grid.Rows[3].Cells["Value"].Value = "3500";
            grid.Rows[4].Cells["Value"].Value = "4";
            Bench.Call(editor, "button_Update_Click", null, EventArgs.Empty);
            // Moving the second row up puts open-short first. Row 2, ConnectDevice, is then
            // deleted, leaving two items.
            Bench.Call(editor, "button_moveUp_Click", null, EventArgs.Empty);
            Select(editor, 2);
            Bench.Call(editor, "button_delItem_Click", null, EventArgs.Empty);
            Assert.Equal("OpenShort/Open Short - Avg/0/2500/3500/4;0;0/False|SetupPIDVID/Program PID/VID/0/0/0//True", Describe(program));

            Bench.Field<TextBox>(editor, "textBox_FileName").Text = "Line 3";
            editor.setNewFileName(file);
            Bench.Call(editor, "button_save_Click", null, EventArgs.Empty);
            // The saved file must not contain the program's XML as plain text.
            Assert.DoesNotContain("<TestProgram", File.ReadAllText(file));

            PTool_Params reopened = Editor(device, file);
            TestProgram loaded = Bench.Field<TestProgram>(reopened, "m_TestProgram");
            Assert.Equal(Describe(program), Describe(loaded));
            Assert.Equal("Line 3", loaded.getProgramName());
            Assert.Equal(2, Bench.Field<ListView>(reopened, "listView1").Items.Count);
            // Reopening must not leave behind a file at the name Module1.Dec_fileName gives for
            // this file.
            Assert.False(File.Exists(Module1.Dec_fileName(file)));

            byte[] saved = File.ReadAllBytes(file);
            // After New, saving is cancelled by closing every modal form the save opens. The file
            // on disk must then be byte for byte what it was before.
            Bench.Call(reopened, "button_new_Click", null, EventArgs.Empty);
            Timer cancel = new Timer { Interval = 300 };
            cancel.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList().ForEach(form => form.Close());
            cancel.Start();
            Bench.Call(reopened, "button_save_Click", null, EventArgs.Empty);
            cancel.Stop();
            Assert.Equal(saved, File.ReadAllBytes(file));
        }

        [Fact]
        public void UpdateKeepsTheStepsNameAndTimeAndHeadersAreNoCells()
        {
            SelsatiaDevice device = Bench.Connect();
            PTool_Params editor = Editor(device, "");
            TestProgram program = Bench.Field<TestProgram>(editor, "m_TestProgram");
            Insert(editor, 5);
            Insert(editor, 22);
            Select(editor, 1);
            DataGridView grid = Bench.Field<DataGridView[]>(editor, "arrayDGV")[0];
            // "0003" is read as the number 3, and the step keeps its name when updated.
            grid.Rows[2].Cells["Value"].Value = "0003";
            Bench.Call(editor, "button_Update_Click", null, EventArgs.Empty);
            Assert.Equal("Check RefImg Status", program.getTestItem(1).getTestName());
            Assert.Equal(3, program.getTestItem(1).LowLimit);

            Select(editor, 0);
            grid = Bench.Field<DataGridView[]>(editor, "arrayDGV")[0];
            // A double click on the header row, row index -1, must be ignored and must not be
            // treated as a cell.
            Bench.Call(editor, "dataGridView_CellDoubleClick", grid, new DataGridViewCellEventArgs(1, -1));
            grid.Rows[3].Cells["Value"].Value = "120";
            Bench.Call(editor, "button_Update_Click", null, EventArgs.Empty);
            Select(editor, 1);
            Select(editor, 0);
            // Switching to another row and back reloads the grid, which shows that Update stored
            // 120 in the first item.
            Assert.Equal("120", Bench.Field<DataGridView[]>(editor, "arrayDGV")[0].Rows[3].Cells["Value"].Value);

            // The list built without a program closes on Cancel and on Insert.
            foreach (string button in new[] { "button_cancel", "button_add" })
            {
                // A list opened without a program still closes on both buttons. Closing a form
                // shown with Show disposes it.
                PTool_ItemList list = new PTool_ItemList();
                list.Show();
                Bench.Field<ListBox>(list, "listBox1").SelectedIndex = 1;
                Bench.Field<Button>(list, button).PerformClick();
                Assert.True(list.IsDisposed);
            }
        }

        [Fact]
        public void InsertAsksThePasswordAndAWrongOneInsertsNothing()
        {
            SelsatiaDevice device = Bench.Connect();
            // The wrong password is tried first. It must leave PTool_ItemList_wnd null, and only
            // the accepted one opens the list.
            foreach (string password in new[] { "wrongpsw", "ptoolpsw" })
            {
                PTool_Params editor = Editor(device, "");
                Timer answer = AnswerPassword(password);
                Bench.Call(editor, "button_addItem_Click", null, EventArgs.Empty);
                answer.Stop();
                PTool_ItemList list = Bench.Field<PTool_ItemList>(editor, "PTool_ItemList_wnd");
                Assert.Equal(password == "ptoolpsw", list != null);
                if (list != null)
                    list.Close();
            }
        }
    }
}
