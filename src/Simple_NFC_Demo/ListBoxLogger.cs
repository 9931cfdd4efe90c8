using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dallatix
{
	/// <summary>
	/// Writes log text into a list box, one item a line. It may be called from any thread: the text
	/// is queued and reaches the list box on its own thread, once its handle exists.
	/// </summary>
	public class ListBoxLogger
	{
		ListBox		Box;
		bool		LineOpen = false;	// the last item takes further text
		List<KeyValuePair<string, bool>>	Pending = new List<KeyValuePair<string, bool>>();

		public ListBoxLogger( ListBox Box )
		{
			this.Box = Box;
			// Text written before the window exists appears once it does
			Box.HandleCreated += delegate { Flush(); };
		}

		// Appends text to the current line
		public void Write( string Text )
		{
			Post( Text, false );
		}

		// Appends text and ends the line
		public void WriteLine( string Text )
		{
			Post( Text, true );
		}

		// Ends the current line, or adds an empty one if it is already ended
		public void NewLine()
		{
			Post( "", true );
		}

		private void Post( string Text, bool EndLine )
		{
			lock (Pending)
				Pending.Add( new KeyValuePair<string, bool>( Text, EndLine ) );

			// Without a handle the text waits for HandleCreated
			if (!Box.IsHandleCreated)
				return;

			try
			{
				if (Box.InvokeRequired)
					Box.BeginInvoke( new MethodInvoker( Flush ) );
				else
					Flush();
			}
			catch (InvalidOperationException) { }	// the window is closing: the text is dropped
		}

		private void Flush()
		{
			lock (Pending)
			{
				if (Pending.Count == 0)
					return;

				Box.BeginUpdate();
				foreach (KeyValuePair<string, bool> Part in Pending)
				{
					if (LineOpen)
						Box.Items[Box.Items.Count - 1] = Box.Items[Box.Items.Count - 1] + Part.Key;
					else
						Box.Items.Add( Part.Key );
					LineOpen = !Part.Value;
				}
				Pending.Clear();

				// keep the newest line in view
				Box.TopIndex = Box.Items.Count - 1;
				Box.EndUpdate();
			}
		}
	}
}
