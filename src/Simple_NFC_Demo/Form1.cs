using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO.Ports;
using System.Threading;

namespace Simple_NFC_Demo
{
	public partial class Form1 : Form
	{
		bool	Run = false;
		byte[]	Message;		// Message buffer
		
		SerialPort TWNPort;
		Dallatix.ListBoxLogger Logger;
        
		public Form1()
		{
			// Init form
			InitializeComponent();

			// Init URI-Type picklist
			cbURIType.Items.Clear();
			TURITypes URITypes = new TURITypes();
			foreach (TSNEPCMD Type in URITypes)
				cbURIType.Items.Add( Type );
			cbURIType.SelectedIndex = 1;
            
			// Create message
			byte header = 0xD1;
			// The initial payload hard-codes 0x01 as its first byte rather than reading the
			// selected Token.
			byte[] typefield = new byte[1] { 0x55 };	byte[] IDCode = new byte[1] { 0x01 };
			IDCode = AddByteArray( IDCode, System.Text.Encoding.UTF8.GetBytes( "nfc-demo.example" ) );
			// Message is still null here, so the Add helpers start a new array.
			Message = AddByte2Array( Message, header );
			Message = AddByte2Array( Message, Convert.ToByte( typefield.Length ) );
			Message = AddByte2Array( Message, Convert.ToByte(IDCode.Length ));
			Message = AddByteArray( Message, typefield );
			Message = AddByteArray( Message, IDCode );
			txtURIString.Text = "nfc-demo.example";
			txtCurentString.Text = "nfc-demo.example";
			TSNEPCMD type = (TSNEPCMD)cbURIType.SelectedItem;
			txtCurrentURItype.Text = type.Name;

			// Connect LogBoxWriter to listbox
			Logger = new Dallatix.ListBoxLogger(lbLogger);

			// Create serial port
			TWNPort = new SerialPort();

			// Start communication thread
			Run = true;
            Thread runningThread = new Thread( new ThreadStart( threadSearch ) );
			runningThread.Start();
		}

		private void btnChangeMessage_Click(object sender, EventArgs e)
		{
			// Built in a fresh array and swapped in whole at the end, so the worker never sends a
			// half-built message and a refused text keeps the old one.
			byte[] NewMessage = null;

			// Create message
			byte header = 0xD1;
			byte[] typefield = new byte[1] { 0x55 };
			byte[] IDCode = new byte[1];
			TSNEPCMD type = (TSNEPCMD)cbURIType.SelectedItem;
			IDCode[0] = System.Convert.ToByte( type.Token );
			IDCode = AddByteArray( IDCode, System.Text.Encoding.UTF8.GetBytes( txtURIString.Text ) );
			NewMessage = AddByte2Array( NewMessage, header );
			NewMessage = AddByte2Array( NewMessage, Convert.ToByte( typefield.Length ) );
			// The payload length must fit one byte. A MaxLength of 254 plus the ID byte gives 255
			// for ASCII text, but UTF-8 uses several bytes for non-ASCII characters, so a longer
			// payload is refused.
			if ( IDCode.Length > 255 )
			{
				Logger.WriteLine( "Error: URI too long, message not changed" );
				return;
			}
			NewMessage = AddByte2Array( NewMessage, Convert.ToByte( IDCode.Length ) );
			NewMessage = AddByteArray( NewMessage, typefield );
			NewMessage = AddByteArray( NewMessage, IDCode );
			Message = NewMessage;
			txtCurentString.Text = txtURIString.Text;
			txtCurrentURItype.Text = type.Name;
			Logger.WriteLine( "Message changed" );
		}

		private void cbReceiveMessage_CheckedChanged(object sender, EventArgs e)
		{
			// Receive mode does not use Message, so its editing controls are disabled.
			cbURIType.Enabled = !cbReceiveMessage.Checked;
			txtURIString.Enabled = !cbReceiveMessage.Checked;
			btnChangeMessage.Enabled = !cbReceiveMessage.Checked;
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The worker tests Run only between passes, so it stops after the current pass and
			// then closes the port.
			Run = false;    // terminate thread
		}
        //-------------------------------------------------
		private void DoNFCCommunication()
		{
			// Each pass finds a device, waits for the link, sends or receives, then waits until
			// the link drops.
			if (!SearchTAG())
				return;

			// Give the Android device some time to establish  the SNEP connection.
			DateTime now = DateTime.Now;
			// Polls until the state reaches 2, for at most 500 milliseconds; a device that is still
			// in range is found again on the next pass.
			while (SNEP_GetConnectionState() < 2)
				if ( ( DateTime.Now - now ) > new System.TimeSpan(0,0,0,0,500) )
					return;

			Logger.WriteLine("Device found and connected");

			// if box is checked, read message, else send message
			if (cbReceiveMessage.Checked)
			{
				Logger.WriteLine("Receiving message...");

				// wait for end of connection
				while ( SNEP_GetConnectionState() > 1 )
				{ // print message
					// ReceiveMessage returns null while no message is pending. PrintData then
					// prints nothing, so this loop just keeps polling.
					PrintData( ReceiveMessage(Logger), 16, Logger );
				}
			}
			else
			{
				Logger.Write("Sending Message...");

				if ( !SendMessage( Message, Logger ))
					Logger.WriteLine("failed");
				else
				{
					Logger.WriteLine("complete");
					Logger.WriteLine("Device still connected");

					// wait for end of connection
					while ( SNEP_GetConnectionState() > 1 )
						;
				}
			}

			Logger.WriteLine("Device disconnected");
		}

		private void threadSearch()
		{
			bool	Connected = false;

            while (Run)
			{
				try
				{
					// The port name is looked up again on every pass. An empty result after
					// connecting is reported as a disconnect.
					string tempPort = GetTWNPortName( 0 );

					if ( !Connected )
					{
						// An empty message marks the no-reader case. The catch block does not log
						// it, so a missing reader is retried quietly.
						if ( tempPort == "" )
							throw new ApplicationException( "" );

						Thread.Sleep(100);
						ConnectTWN4( tempPort );
						SetTagTypeNFC();
						SNEP_Init();

						Logger.WriteLine( "TWN4 connected" );
						
						Connected = true;
					}

					// Check if connected
					if ( tempPort == "" )
						throw new ApplicationException( "TWN4 disconnected" );

					//wait for device in NFC range, send and display ARDO response
					DoNFCCommunication();
				}
				catch (Exception ex)
				{
					if ( ex.Message != "" )
						Logger.WriteLine( "Error: " + ex.Message );

					try
					{
						if ( Connected )
							Logger.WriteLine( "Disconnecting from TWN4" );

						// Any failure, including a timeout, resets Connected, so the next pass
						// reopens the port and repeats the reader setup.
						Connected = false;
						TWNPort.Close();
					}
					catch { }
				}
			}

			try
			{
				TWNPort.Close();
			}
			catch { }
		}

		/// <summary>
		/// Sends the buffer in fragments whose size the reader reports. An empty buffer returns
		/// true without any reader command.
		/// </summary>
		private bool SendMessage(byte[] MessageBuffer, Dallatix.ListBoxLogger Logger)
		{
			// if there is nothing to send, return
			if (MessageBuffer.Length == 0)
				return true;

			// Start message and wait for device to respond
			if (!SNEP_BeginMessage(MessageBuffer.Length))
				return false;

			int BytesRemaining = MessageBuffer.Length;
			int pos = 0;

			// While all data is not sent
			while (pos < MessageBuffer.Length)
			{
				// The size is polled until it is nonzero. A state below 2 or a failed query ends
				// the send.
				int FragmentSize = 0;

				// Give the PN544 or the Android device some time to receive the fragment size.
				do
				{
					// check connection
					if (SNEP_GetConnectionState() < 2)
					{
						Logger.WriteLine("failed");
						return false;
					}

					// query fragment size
					if (!GetFragmentByteCount(0, out FragmentSize))
					{
						Logger.WriteLine("failed");
						return false;
					}
				} while (FragmentSize == 0);


				int Fragment = FragmentSize;
				// For example, a 20-byte message with a reported size of 16 goes out as 16 bytes,
				// then 4.
				if (Fragment > BytesRemaining)
					Fragment = BytesRemaining;

				Logger.Write("TX " + Fragment.ToString() + " Bytes: ");

				if (!SNEP_SendMessageFrag( GetSegmentFromByteArray( MessageBuffer, pos, Fragment ) ) )
					return false;
				
				pos += Fragment;
				BytesRemaining -= Fragment;

				Logger.WriteLine("OK, " + BytesRemaining.ToString() + " Bytes remaining");
			}

			return true;
		}
        //-------------------------------------------------
		private byte[] ReceiveMessage(Dallatix.ListBoxLogger Logger)
		{
			int MessageLength;
			byte[] Fragment = null;
			byte[] Message = null;

			// A failed test means nothing is pending and gives null.
			if ( !TestMessage( out MessageLength ) )
				return null;

			Logger.NewLine();

			do
			{
				// Direction 1 asks for the receive fragment size; SendMessage uses 0.
				int BytesInFragment = 0;
				// Give the PN544 or the Android device some time to receive the fragment size.
				do
				{
					// check connection
					if (SNEP_GetConnectionState() < 2)
					{
						Logger.WriteLine("Receiving message failed");
						return null;
					}

					// query fragment size
					if (!GetFragmentByteCount(1, out BytesInFragment))
					{
						Logger.WriteLine("Receiving message failed");
						return null;
					}
				} while (BytesInFragment == 0);

				Logger.Write( "TX " + BytesInFragment.ToString() + " Bytes: ");

				if ( !ReceiveMessageFragment( Convert.ToUInt16( BytesInFragment ), out Fragment ) )
				{
					Logger.WriteLine("Receiving message failed");
					return null;
				}

				Message = AddByteArray( Message, Fragment );
				// Counts down by the size asked for, not by the bytes returned. For example, a
				// total of 40 with fragments of 32 and 8 leaves 8, then 0, and the loop ends.
				MessageLength -= BytesInFragment;

				Logger.WriteLine("OK, " + MessageLength.ToString() + " Bytes remaining");
			}
			while (MessageLength > 0);

			return Message;
		}

		/// <summary>
		/// Prints WindowSize bytes per row after an eight-digit hex offset. WindowSize must be
		/// positive because it is a divisor. Returns false only for null data.
		/// </summary>
		private bool PrintData(byte[] Data, int WindowSize, Dallatix.ListBoxLogger Writer)
		{
			int i = 0;

			if (Data == null)
				return false;

			Writer.Write("[" + i.ToString("x8") + "]  ");

			while ( i < Data.Length )
			{
				// The text column of a full row is printed when the next row starts, not after its
				// last byte.
				if ( (i % WindowSize) == 0 && i / WindowSize > 0 )
				{
					Writer.WriteLine("  |" + GetMyASCIIString( Data, i - WindowSize, WindowSize ) + "|");
					Writer.Write("[" + i.ToString("x8") + "]  ");
				}

				Writer.Write(" " + Data[i].ToString("X2"));
				i++;
			}

			if (i % WindowSize == 0)
				Writer.WriteLine("  |" + GetMyASCIIString( Data, i - WindowSize, WindowSize ) + "|");
			else
			{
				// Pads a short last row. With 20 bytes and a window of 16, 4 bytes remain, so 12
				// three-space gaps and 12 single spaces keep both columns aligned.
				for (int j = 0; j < WindowSize - (i % WindowSize); j++)
					Writer.Write("   ");

				Writer.Write("  |" + GetMyASCIIString( Data, i - ( i % WindowSize ), (i % WindowSize) ));

				for (int j = 0; j < WindowSize - (i % WindowSize); j++)
					Writer.Write(" ");

				Writer.WriteLine("|");
			}

			return true;
		}

		private string GetMyASCIIString(byte[] Data, int index, int count)
		{
			// return if index & count are out of range
			if (index + count > Data.Length)
				return null;

			string str = null;
			for (int i = 0; i < count; i++)
			{
				// Only the visible bytes 0x21 to 0x7E print as themselves. All others, including
				// space, print as a bullet.
				if (Data[index + i] >= 0x21 && Data[index + i] < 0x7F)
					str += System.Text.Encoding.UTF8.GetString( Data, index + i, 1 );
				else
					str += "•";
			}

			return str;
		}

		private bool SetTagTypeNFC()
		{
			byte[] txBuffer = new byte[10] { 0x05, 0x02, 0x00, 0x00, 0x00, 0x00, 0x80, 0x00, 0x00, 0x00 };
			byte[] rxbuffer, compBuffer;
			compBuffer = new byte[1] { 0x00 };

			rxbuffer = DoTXRX( txBuffer );

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 1))
				return false;

			return true;
		}

		private bool SearchTAG()
		{
			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[3] { 0x05, 0x00, 0x10 };
			compBuffer = new byte[2] { 0x00, 0x01 };

			// normaly receive buffer is the same as compare buffer
			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 2))
				return false;

			return true;
		}

		private bool SNEP_BeginMessage(int MSGlen)
		{
			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[2] { 0x18, 0x03 };
			// The length is sent as four bytes in machine byte order, unlike the two-byte fragment
			// lengths.
			txBuffer = AddByteArray( txBuffer, System.BitConverter.GetBytes( MSGlen ) );
			compBuffer = new byte[2] { 0x00, 0x01 };

			// normaly receive buffer is the same as compare buffer
			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 2))
				return false;

			return true;
		}

		private byte SNEP_GetConnectionState()
		{
			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[2] { 0x18, 0x01 };
			compBuffer = new byte[1] { 0x00 };

			// normaly receive buffer is the same as compare buffer
			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 1))
				return 0;	// state is invalid

			// Needs a reply of at least two bytes. A status byte other than 0x00 gives 0, which
			// callers treat as not connected.
			return rxbuffer[1];
		}

		private bool GetFragmentByteCount(byte Direction, out int MaxFragmentSize)
		{
			MaxFragmentSize = 0;

			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[2] { 0x18, 0x02 };
			txBuffer = AddByte2Array(txBuffer, Direction);
			compBuffer = new byte[1] { 0x00 };

			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 1))
				return false;

			// Attention! ToUInt16 requires 2 bytes! They are taken from 1..2 in rxBuffer!
			MaxFragmentSize = BitConverter.ToUInt16(GetSegmentFromByteArray(rxbuffer, 1, 2), 0);

			return true;
		}

		private bool SNEP_Init()
		{
			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[2] { 0x18, 0x00 };
			compBuffer = new byte[2] { 0x00, 0x01 };

			// normaly receive buffer is the same as compare buffer
			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 2))
				return false;

			return true;
		}

		private bool ReceiveMessageFragment(ushort FragmentLen, out byte[] ReceivedMessage)
		{
			ReceivedMessage = null;

			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[2] { 0x18, 0x06 };
			txBuffer = AddByteArray( txBuffer, BitConverter.GetBytes( FragmentLen ) );
			compBuffer = new byte[2] { 0x00, 0x01 };

			// normaly receive buffer is the same as compare buffer
			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 2))
				return false;

			ReceivedMessage = GetSegmentFromByteArray( rxbuffer, 4, rxbuffer.Length - 4 );

			return true;
		}

		private bool SNEP_SendMessageFrag(byte[] Message)
		{
			byte[] txBuffer, compBuffer, rxbuffer;
			txBuffer = new byte[2] { 0x18, 0x04 };
			// Convert.ToUInt16 throws OverflowException for a fragment above 65535 bytes.
			txBuffer = AddByteArray(txBuffer, BitConverter.GetBytes(Convert.ToUInt16(Message.Length)));
			txBuffer = AddByteArray(txBuffer, Message);
			compBuffer = new byte[2] { 0x00, 0x01 };

			// normaly receive buffer is the same as compare buffer
			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 2))
				return false;

			return true;
		}

		private bool TestMessage(out int MessageLength)
		{
			byte[] txBuffer, compBuffer, rxbuffer;
			MessageLength = 0;	// MessageLen default 0

			txBuffer = new byte[2] {0x18, 0x05};
			compBuffer = new byte[2] {0x00, 0x01};

			rxbuffer = DoTXRX(txBuffer);

			if (!CompareArraysSegments(compBuffer, 0, rxbuffer, 0, 2))
				return false;

			// Four bytes are copied from offset 2, but ToUInt16 reads only the first two, in
			// machine byte order.
			MessageLength = BitConverter.ToUInt16(GetSegmentFromByteArray(rxbuffer, 2, 4), 0);

			return true;
		}

		private byte[] GetByteArrayfromPRS(string PRSString)
		{
			if (PRSString.Length < 1)
				return null;

			// An odd trailing character is ignored, so 5 characters give 2 bytes. Byte.Parse
			// throws FormatException on non-hex text.
			byte[] PRSStream = new byte[PRSString.Length / 2];

			for (int i = 0; i < PRSStream.Length; i++)
				PRSStream[i] = Byte.Parse(PRSString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);

			return PRSStream;
		}

		private string GetPRSfromByteArray(byte[] PRSStream)
		{
			if (PRSStream.Length < 1)
				return null;

			string PRSString = null;

			for (int i = 0; i < PRSStream.Length; i++)
				PRSString += PRSStream[i].ToString("X2");

			return PRSString;
		}
        //-------------------------------------------------
		private void ConnectTWN4( string PortName )
		{
			// Set port parameters
			TWNPort.PortName = PortName;
			TWNPort.BaudRate = 115200;
			TWNPort.DataBits = 8;
			TWNPort.StopBits = StopBits.One;
			TWNPort.Parity = Parity.None;
			// ReadLine throws TimeoutException after 2000 ms. The worker loop catches it, closes
			// the port and reconnects on its next pass.
			TWNPort.ReadTimeout = 2000;
			TWNPort.WriteTimeout = 2000;
			// WriteLine and ReadLine both use this, so each command ends with CR and each reply is
			// complete at its CR.
			TWNPort.NewLine = "\r";

			// Try to open port
			TWNPort.Open();
		}

		/// <summary>
		/// Sends CMD as uppercase hex text and parses the reply line back into bytes. Callers
		/// require reply byte 0 to be 0x00, and some also require byte 1 to be 0x01.
		/// </summary>
		private byte[] DoTXRX(byte[] CMD)
		{
			// Stale bytes are dropped first so that a late reply to an earlier command is not read
			// as this one's answer.
			TWNPort.DiscardInBuffer();

			// Send PRS command
			TWNPort.WriteLine( GetPRSfromByteArray( CMD ) );

			// get response
			return GetByteArrayfromPRS( TWNPort.ReadLine() );
		}
        //-------------------------------------------------
		private string RegHKLMQuerySZ( string SubKey, string ValueName )
		{
			string	RetVal;
			RegistryKey	Key;

			// Returns "" when the key or value is missing, empty or not a string value, so callers
			// test only for "".
			Key = Registry.LocalMachine.OpenSubKey( SubKey );
			if ( Key == null )
				return "";
				
			if (Key.GetValue(ValueName) != null)
				RetVal=Key.GetValue(ValueName).ToString();
			else
				RetVal = "";
			
			// The key is closed on every path, so that a later lookup reads it anew
			if ( RetVal != "" && Key.GetValueKind( ValueName ) != RegistryValueKind.String )
				RetVal = "";
			
			Key.Close();
			return RetVal;
		}

		private string FindUSBDevice(string Driver, string DevicePath)
		{
			int Index = 0;
			while (true)
			{
				// Values named 0, 1, 2 and so on are read in turn until one is missing.
				string Key = "SYSTEM\\CurrentControlSet\\Services\\" + Driver + "\\Enum";
				string EnumVal = RegHKLMQuerySZ(Key, Index.ToString());

				// if there are no more entries, exit and return ""
				if (EnumVal == "")
					return "";

				// Compare the path string, if it's the searched device, return the whole path
				string Path = EnumVal.Substring(0, DevicePath.Length).ToUpper();
				// DevicePath must be given in upper case, since only the registry text is
				// uppercased.
				if (Path == DevicePath)
					return EnumVal;

				// next index
				Index++;
			}
		}

		private int GetCOMPortNr(string Device)
		{
			string Key = "SYSTEM\\CurrentControlSet\\Enum\\" + Device + "\\Device Parameters";
			string Value = RegHKLMQuerySZ(Key, "PortName");

			// if key doesn't exist, return 0
			if (Value == "")
				return 0;

			// if string is too short, return 0
			if (Value.Length < 4)
				return 0;

			// get port number from substring
			int PortNr = Convert.ToUInt16(Value.Substring(3));
			// Expects "COM" followed by a number, so "COM7" gives 7. Numbers outside 1 to 256 give
			// 0.
			if (PortNr < 1 || PortNr > 256)
				return 0;

			// return the port number
			return PortNr;
		}

		private string GetCOMPortString(int PortNr)
		{
			// COM port string, if the port number is valid
			if (PortNr < 1 || PortNr > 256)
				return "";

			return "COM" + PortNr.ToString();
		}

		/// <summary>
		/// 0 searches the registry for the USB device. Any other number is used directly as COMn.
		/// Any failure gives "".
		/// </summary>
		private string GetTWNPortName(int PortNr)
		{
			string PortName;

			// If the port number equals 0, search for the NIDC
			if (PortNr == 0)
			{
				// NIDC string
				string DeviceKEY = FindUSBDevice("usbser", "USB\\VID_09D8&PID_0420\\");

				// if NIDC not found, return nothing
				if (DeviceKEY == "")
					return "";

				// get port string from NIDC description
				PortName = GetCOMPortString(GetCOMPortNr(DeviceKEY));

				if (PortName == "")
					return "";
			}
			else
			{	// convert port nr to port name
				PortName = GetCOMPortString(PortNr);

                if (PortName == "")
                    return "";
            }

			// return port name
			return PortName;
        }

		//support functions
		private byte[] AddByteArray(byte[] Source, byte[] Add)
		{
			// When Source is null, Add itself is returned, not a copy.
			if  (Source == null)
				return Add;

			byte[] NewSource = new byte[Source.Length + Add.Length];
			for (int i = 0; i < Source.Length; i++)
				NewSource[i] = Source[i];

			for (int i = Source.Length; i < NewSource.Length; i++)
				NewSource[i] = Add[i-Source.Length];

			return NewSource;
		}

		private byte[] AddByte2Array(byte[] Source, byte Add)
		{
			if  (Source == null)
				return new byte[1] {Add};

			byte[] NewSource = new byte[Source.Length + 1];
			for (int i = 0; i < Source.Length; i++)
				NewSource[i] = Source[i];
			NewSource[Source.Length] = Add;

			return NewSource;
		}

		private byte[] GetSegmentFromByteArray(byte[] Source, int index, int count)
		{
			byte[] result = new byte[count];
			// Without a bounds check, an index plus count past the end of Source throws
			// IndexOutOfRangeException.
			for (int i = index; i < index + count; i++)
				result[i - index] = Source[i];

			return result;
		}

		/// <summary>
		/// Returns false instead of throwing when either range runs past its array, so a short
		/// reply counts as a mismatch.
		/// </summary>
		private bool CompareArraysSegments(byte[] Array1, int index1, byte[] Array2, int index2, int count)
		{
			// return if index & count are out of range
			if (index1 + count > Array1.Length || index2 + count > Array2.Length)
				return false;

			// compare the two arrays using the two indexes and count
			for (int i = 0; i < count; i++)
				if (Array1[i + index1] != Array2[i + index2])
					return false;

            // return true if the arrays are matching completely
            return true;
		}
    }
}
