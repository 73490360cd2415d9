/*
 * Opens and saves test programs for the editor through file dialogs that start in the program
 * folder. Opening hands the chosen path to Preset. Saving writes the program's XML to a temporary
 * file and encrypts it into the target. Only a successful Save As records the new path, and Save
 * then prefers that path over the loaded one.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class PTool_Params
    {
        public const string PROGRAM_FILTER = "P-Tool programs (*.ptp)|*.ptp|All files (*.*)|*.*";

        private void button_open_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.InitialDirectory = Module1.GetCurrentPath();
            openFileDlg.Title = "Open Test Program";
            openFileDlg.Filter = PROGRAM_FILTER;

            DialogResult dr = openFileDlg.ShowDialog();
            // Once the modal dialog closes, the editor is raised again and pending messages are
            // processed before the chosen file is acted on.
            this.BringToFront();
            Application.DoEvents();

            if (dr == DialogResult.OK)
                this.Preset(openFileDlg.FileName);
            openFileDlg.Dispose();
        }

        // Saves to the program's file; a program never saved asks for a name as Save As does.
        private void button_save_Click(object sender, EventArgs e)
        {
            // A name recorded by Save As wins over the file the editor was preset with. With
            // neither, as for a new program, Save falls through to Save As.
            string filename = String.IsNullOrEmpty(this.m_NewFileName) ? this.m_FileName : this.m_NewFileName;
            if (String.IsNullOrEmpty(filename))
                this.button_saveas_Click(sender, e);
            else
                this.SaveProgram(filename);
        }

        private void button_saveas_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.InitialDirectory = Module1.GetCurrentPath();
            saveFileDlg.Title = "Save Test Program";
            saveFileDlg.Filter = PROGRAM_FILTER;
            // The suggested name is the program name plus the extension, e.g. "panel" gives
            // panel.ptp.
            saveFileDlg.FileName = this.textBox_FileName.Text + ".ptp";

            DialogResult dr = saveFileDlg.ShowDialog();
            this.BringToFront();
            Application.DoEvents();

            // The new name is recorded only after the encrypted file is written, so a failed save
            // leaves Save's target unchanged.
            if (dr == DialogResult.OK && this.SaveProgram(saveFileDlg.FileName))
                this.setNewFileName(saveFileDlg.FileName);
            saveFileDlg.Dispose();
        }

        /// <summary>
        /// Writes the program, named by the file-name box, as XML to a temporary file and
        /// encrypts that into p_FileName.
        /// </summary>
        private bool SaveProgram(string p_FileName)
        {
            string tempFile = Path.GetTempFileName();
            this.m_TestProgram.setProgramName(this.textBox_FileName.Text);
            // The using block closes the temporary file before the encryption step reads it.
            using (FileStream fs = new FileStream(tempFile, FileMode.Create))
                this.m_TestProgram.saveProgram(fs);
            if (!new testprogram.testitem.TestItem(0).encrypt_XMLSFile_Crypto(tempFile, p_FileName))
            {
                MessageBox.Show("Warning: The program can't be saved to " + p_FileName + " !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }
    }
}
