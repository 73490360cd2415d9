/*
 * Starts the forms message loop with ProductForm as the main window.
 */
using System;
using System.Windows.Forms;

namespace MibeNor
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new ProductForm());
		}
	}
}
