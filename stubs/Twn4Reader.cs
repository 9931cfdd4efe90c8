// Stand-in for a TWN4 NFC reader with one phone that comes and goes: a plain replacement for the
// device, not its firmware. It reads CR-terminated hex commands on stdin and answers each with a
// CR-terminated line of uppercase hex on stdout (byte 0 the status, 00 = OK). What the phone does
// goes to stderr. Argument: the phone's own message as hex, handed over when the program reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

class Twn4Reader
{
	const int FragmentSize = 16;
	static readonly TimeSpan Away = TimeSpan.FromSeconds( 1.5 );		// out of range between visits
	static readonly TimeSpan Linking = TimeSpan.FromSeconds( 0.3 );		// state 1 before state 2
	static readonly TimeSpan Linger = TimeSpan.FromSeconds( 0.5 );		// stays after a transfer
	static readonly TimeSpan VisitMax = TimeSpan.FromSeconds( 5 );		// leaves without a transfer

	static byte[]		PhoneMessage;
	static DateTime		VisitStart;
	static DateTime?	DoneAt;			// the transfer of this visit is over
	static bool			InRange;
	static List<byte>	Taken;			// the program's message, as far as it came
	static int			Expected;
	static int			Given = -1;		// bytes of PhoneMessage handed over; -1: not asked for

	static void Main( string[] args )
	{
		PhoneMessage = args.Length > 0 && args[0] != "" ? FromHex( args[0] ) : null;
		VisitStart = DateTime.Now + Away;

		Stream input = Console.OpenStandardInput();
		Stream output = Console.OpenStandardOutput();
		StringBuilder line = new StringBuilder();
		int c;
		while ((c = input.ReadByte()) >= 0)
		{
			if (c != '\r')
			{
				if (c != '\n')
					line.Append( (char)c );
				continue;
			}
			if (line.Length < 4)
				continue;

			byte[] reply = Encoding.ASCII.GetBytes( ToHex( Answer( FromHex( line.ToString() ) ), "" ) + "\r" );
			line.Length = 0;
			output.Write( reply, 0, reply.Length );
			output.Flush();
		}
	}

	// 0: no phone, 1: linking, 2: connected
	static int State()
	{
		DateTime now = DateTime.Now;
		if (now < VisitStart)
			return 0;

		if (now > VisitStart + VisitMax || (DoneAt != null && now > DoneAt + Linger))
		{
			Console.Error.WriteLine( "phone left" );
			VisitStart = now + Away;
			DoneAt = null;
			InRange = false;
			Taken = null;
			Given = -1;
			return 0;
		}

		if (!InRange)
			Console.Error.WriteLine( "phone in range" );
		InRange = true;
		return now < VisitStart + Linking ? 1 : 2;
	}

	static byte[] Answer( byte[] cmd )
	{
		int state = State();
		bool connected = state == 2;

		if (cmd[0] == 0x05 && cmd[1] == 0x02)	// set tag types
			return new byte[] { 0x00 };
		if (cmd[0] == 0x05 && cmd[1] == 0x00)	// search tag
			return Result( state > 0 );
		if (cmd[0] != 0x18)
			return new byte[] { 0x01 };			// unknown command

		switch (cmd[1])
		{
		case 0x00:	// SNEP init
			return Result( true );

		case 0x01:	// connection state
			return new byte[] { 0x00, (byte)state };

		case 0x02:	// fragment byte count: 0 what the phone takes, 1 what it gives
			int count = 0;
			if (connected && cmd[2] == 0)
				count = FragmentSize;
			else if (connected && Given >= 0)
				count = Math.Min( FragmentSize, PhoneMessage.Length - Given );
			return Concat( new byte[] { 0x00 }, BitConverter.GetBytes( (ushort)count ) );

		case 0x03:	// begin message
			if (!connected)
				return Result( false );
			Expected = (int)BitConverter.ToUInt32( cmd, 2 );
			Taken = new List<byte>();
			return Result( true );

		case 0x04:	// send fragment
			int length = BitConverter.ToUInt16( cmd, 2 );
			if (!connected || Taken == null)
				return Result( false );
			Taken.AddRange( Segment( cmd, 4, length ) );
			Console.Error.WriteLine( "phone took a fragment of " + length + " bytes" );
			if (Taken.Count >= Expected)
			{
				Console.Error.WriteLine( "phone received: " + ToHex( Taken.ToArray(), " " ) );
				Taken = null;
				DoneAt = DateTime.Now;
			}
			return Result( true );

		case 0x05:	// test message
			if (!connected || PhoneMessage == null || DoneAt != null)
				return Result( false );
			Given = 0;
			return Concat( Result( true ), BitConverter.GetBytes( (uint)PhoneMessage.Length ) );

		case 0x06:	// receive fragment
			if (!connected || Given < 0)
				return Result( false );
			byte[] fragment = Segment( PhoneMessage, Given, Math.Min( BitConverter.ToUInt16( cmd, 2 ), PhoneMessage.Length - Given ) );
			Given += fragment.Length;
			if (Given == PhoneMessage.Length)
			{
				Console.Error.WriteLine( "phone handed over " + Given + " bytes" );
				Given = -1;
				DoneAt = DateTime.Now;
			}
			return Concat( Concat( Result( true ), BitConverter.GetBytes( (ushort)fragment.Length ) ), fragment );
		}

		return new byte[] { 0x01 };
	}

	static byte[] Result( bool value )
	{
		return new byte[] { 0x00, (byte)(value ? 0x01 : 0x00) };
	}

	static byte[] Concat( byte[] a, byte[] b )
	{
		byte[] result = new byte[a.Length + b.Length];
		a.CopyTo( result, 0 );
		b.CopyTo( result, a.Length );
		return result;
	}

	static byte[] Segment( byte[] source, int index, int count )
	{
		byte[] result = new byte[count];
		Array.Copy( source, index, result, 0, count );
		return result;
	}

	static byte[] FromHex( string text )
	{
		byte[] result = new byte[text.Length / 2];
		for (int i = 0; i < result.Length; i++)
			result[i] = Convert.ToByte( text.Substring( i * 2, 2 ), 16 );
		return result;
	}

	static string ToHex( byte[] data, string separator )
	{
		return BitConverter.ToString( data ).Replace( "-", separator );
	}
}
