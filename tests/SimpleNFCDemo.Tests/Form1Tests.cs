using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Simple_NFC_Demo;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace SimpleNFCDemo.Tests
{
	/// <summary>
	/// The program's jobs through Form1, against the reader stand-in that stubs/twn4.sh plugs in
	/// around the test run (see README).
	/// </summary>
	public class Form1Tests : IDisposable
	{
		static readonly string TWNDir = Environment.GetEnvironmentVariable( "TWN4_DIR" );
		Form1	Form;
		bool	Unplugged;

		public Form1Tests()
		{
			// Form1 opens COM7 in the working folder
			Environment.CurrentDirectory = TWNDir;
		}

		public void Dispose()
		{
			if (Form != null)
			{
				if (!Form.IsDisposed)
					Form.Close();
				// The next test's Form1 opens COM7 again, so the port must be free first.
				WaitFor( () => !PortOpen(), 20 );
			}
			if (Unplugged)
				StandIn( "plug" );
		}

		[Fact]
		public void Start_ShowsThePicklistAndTheFirstMessage()
		{
			Open();
			ComboBox types = (ComboBox)Form.Controls["cbURIType"];

			// One entry per URI prefix token from 0 to 35, so index 35 is the last token.
			Assert.Equal( 36, types.Items.Count );
			Assert.Equal( "http://www.", types.Text );
			Assert.Equal( "urn:nfc:", types.Items[35].ToString() );
			Assert.Equal( "http://www.", Form.Controls["txtCurrentURItype"].Text );
			Assert.Equal( "nfc-demo.example", Form.Controls["txtCurentString"].Text );
			Assert.Equal( 493, ((PictureBox)Form.Controls["pictureBox1"]).Image.Width );
		}

		[Fact]
		public void Connect_WaitsQuietlyForTheReader()
		{
			Unplug();
			Open();
			Thread.Sleep( 1500 );
			// WaitFor with one second returns false only if no line ever appears, so a missing
			// reader must log nothing.
			Assert.False( WaitFor( () => Log().Length > 0, 1 ), Log() );

			StandIn( "plug" );
			Unplugged = false;
			Assert.True( WaitFor( () => Log().Contains( "TWN4 connected" ), 10 ), Log() );
		}

		[Fact]
		public void ChangeMessage_SendsTheNewURIRecord()
		{
			Open();
			((ComboBox)Form.Controls["cbURIType"]).SelectedIndex = 4;
			Form.Controls["txtURIString"].Text = "example.org/café";
			((Button)Form.Controls["btnChangeMessage"]).PerformClick();

			Assert.Equal( "https://", Form.Controls["txtCurrentURItype"].Text );
			Assert.Equal( "example.org/café", Form.Controls["txtCurentString"].Text );
			Assert.Contains( "Message changed", Log() );
			// "example.org/café" is 17 bytes in UTF-8
			string record = "phone received: D1 01 12 55 04 65 78 61 6D 70 6C 65 2E 6F 72 67 2F 63 61 66 C3 A9";
			Assert.True( WaitFor( () => PhoneLog().Contains( record ), 15 ), PhoneLog() );

			// 200 characters fit the text box, but their 400 UTF-8 bytes don't fit the record:
			// refused, and the phone still gets the whole previous message
			int before = PhoneLog().Length;
			Form.Controls["txtURIString"].Text = new string( 'é', 200 );
			((Button)Form.Controls["btnChangeMessage"]).PerformClick();
			Assert.Contains( "Error: URI too long, message not changed", Log() );
			Assert.Equal( "example.org/café", Form.Controls["txtCurentString"].Text );
			Assert.True( WaitFor( () => PhoneLog().Substring( before ).Contains( record ), 15 ), PhoneLog() );
		}

		[Fact]
		public void Send_HandsTheMessageOverInFragments()
		{
			int before = PhoneLog().Length;
			Open();
			Assert.True( WaitFor( () => Log().Contains( "complete\nDevice still connected\nDevice disconnected" ), 20 ), Log() );

			// The record is 5 header bytes plus the 16 bytes of "nfc-demo.example", 21 in all, so
			// with 16-byte fragments it goes over as 16 then 5.
			Assert.Contains( "Device found and connected\nSending Message...TX 16 Bytes: OK, 5 Bytes remaining\n"
				+ "TX 5 Bytes: OK, 0 Bytes remaining\ncomplete", Log() );
			Assert.Contains( "phone took a fragment of 16 bytes\nphone took a fragment of 5 bytes\n"
				+ "phone received: D1 01 11 55 01 6E 66 63 2D 64 65 6D 6F 2E 65 78 61 6D 70 6C 65\n",
				PhoneLog().Substring( before ) );
		}

		[Fact]
		public void Receive_PrintsThePhonesMessageAsHexDump()
		{
			Open();
			((CheckBox)Form.Controls["cbReceiveMessage"]).Checked = true;
			Assert.False( Form.Controls["cbURIType"].Enabled );
			Assert.False( Form.Controls["txtURIString"].Enabled );
			Assert.False( Form.Controls["btnChangeMessage"].Enabled );

			// The phone holds "Hi! nfc-demo.example": 20 bytes, a full row and a short one
			Unplug();
			StandIn( "plug 486921206E66632D64656D6F2E6578616D706C65" );
			Unplugged = false;
			// The 4-byte row at offset 10 hex is padded by 12 missing bytes times 3 characters, 36
			// spaces, and its text column by 12 spaces. The space byte 20 shows as •.
			string rows = "[00000000]   48 69 21 20 6E 66 63 2D 64 65 6D 6F 2E 65 78 61  |Hi!•nfc-demo.exa|\n"
				+ "[00000010]   6D 70 6C 65" + new string( ' ', 36 ) + "  |mple" + new string( ' ', 12 ) + "|";
			Assert.True( WaitFor( () => Log().Contains( rows ), 20 ), Log() );
			Assert.Contains( "Receiving message...\n\nTX 16 Bytes: OK, 4 Bytes remaining\nTX 4 Bytes: OK, 0 Bytes remaining\n[", Log() );
		}

		[Fact]
		public void ReaderLost_DisconnectsAndReconnects()
		{
			Open();
			Assert.True( WaitFor( () => Log().Contains( "TWN4 connected" ), 10 ), Log() );

			Unplug();
			Assert.True( WaitFor( () => Log().Contains( "Disconnecting from TWN4" ), 10 ), Log() );
			Assert.Contains( "Error: ", Log() );

			StandIn( "plug" );
			Unplugged = false;
			// Exactly two "TWN4 connected" lines prove a second connection after the reader came
			// back.
			Assert.True( WaitFor( () => Log().Split( '\n' ).Count( line => line == "TWN4 connected" ) == 2, 10 ), Log() );
		}

		[Fact]
		public void Close_StopsTheWorkerAndReleasesThePort()
		{
			Open();
			Assert.True( WaitFor( () => Log().Contains( "TWN4 connected" ), 10 ), Log() );
			Assert.True( PortOpen() );

			Form.Close();
			Assert.True( WaitFor( () => !PortOpen(), 20 ) );
			// no further pass opens it again
			Assert.False( WaitFor( PortOpen, 2 ) );
		}

		void Open()
		{
			Form = new Form1();
			Form.Show();
		}

		void Unplug()
		{
			StandIn( "unplug" );
			Unplugged = true;
		}

		// The log list, a line each
		string Log()
		{
			return string.Join( "\n", ((ListBox)Form.Controls["lbLogger"]).Items.Cast<object>() );
		}

		static string PhoneLog()
		{
			return File.ReadAllText( Path.Combine( TWNDir, "phone.log" ) );
		}

		// Whether this process holds the pseudo-terminal behind COM7 open
		static bool PortOpen()
		{
			// find lists this process's descriptor links that point at the file COM7 resolves to,
			// so empty output means none are open.
			return Shell( "find /proc/" + Process.GetCurrentProcess().Id + "/fd -lname \"$(readlink -f COM7)\"" ) != "";
		}

		static void StandIn( string Arguments )
		{
			Shell( "\"$TWN4_STUB\" " + Arguments );
		}

		static string Shell( string Command )
		{
			// Each embedded single quote becomes '\'' so the command reaches bash -c unchanged,
			// and bash still expands $TWN4_STUB.
			ProcessStartInfo info = new ProcessStartInfo( "bash", "-c '" + Command.Replace( "'", "'\\''" ) + "'" );
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = TWNDir;
			using (Process shell = Process.Start( info ))
			{
				// All output is read before WaitForExit so a full pipe cannot stall the child.
				string output = shell.StandardOutput.ReadToEnd().Trim();
				shell.WaitForExit();
				return output;
			}
		}

		// Runs the window's messages until Condition holds or the time is up
		static bool WaitFor( Func<bool> Condition, double Seconds )
		{
			DateTime end = DateTime.Now.AddSeconds( Seconds );
			while (!Condition())
			{
				if (DateTime.Now > end)
					return false;
				// DoEvents lets queued BeginInvoke calls run, so log lines reach the list box
				// while the test thread waits. With 20 ms sleeps, one second gives about 50
				// checks.
				Application.DoEvents();
				Thread.Sleep( 20 );
			}
			return true;
		}
	}
}
