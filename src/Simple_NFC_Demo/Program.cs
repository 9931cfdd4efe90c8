using System;
using System.Windows.Forms;

namespace Simple_NFC_Demo
{
    static class Program
	{
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            //Give all program formatting by system defaults
			Application.EnableVisualStyles();
			// Must be called before any form is created, or Windows Forms throws
			// InvalidOperationException.
			Application.SetCompatibleTextRenderingDefault( false );

            // Start form 
            Application.Run( new Form1() );
		}
	}
}
