/*
 * Keeps one append-mode writer for a log file whose full name is resolved when the name is set;
 * Open must succeed before Write, and Close may be called any number of times.
 */
using System.IO;

namespace testprogram.datalog
{
	/// <summary>
	/// Append-only text log. A name without a folder is kept in the program's folder.
	/// </summary>
	public class Datalog
	{
		private string m_FileName;
		private StreamWriter m_Writer;

		public Datalog(string p_FileName)
		{
			setFileName(p_FileName);
		}

		public void setFileName(string p_FileName)
		{
			Close();
			// Closing first means a writer never outlives the name it was opened on.
			m_FileName = Path.IsPathRooted(p_FileName) ? p_FileName : Module1.AppendCurrentPath(p_FileName);
		}

		public string FileName
		{
			get { return m_FileName; }
		}

		public bool Open()
		{
			Close();
			try
			{
				m_Writer = new StreamWriter(m_FileName, true);
			}
			catch (IOException e)
			{
				Module1.ConsoleShow("Datalog::Open() " + e.Message);
				return false;
			}
			return true;
		}

		public void Write(string p_Line)
		{
			m_Writer.WriteLine(p_Line);
		}

		public void Close()
		{
			if (m_Writer != null)
				m_Writer.Close();
			m_Writer = null;
		}
	}
}
