using System.Collections.Generic;

namespace Simple_NFC_Demo
{
	/// <summary>
	/// One URI identifier code of an NDEF URI record: the prefix it stands for and its token byte.
	/// </summary>
	public class TSNEPCMD
	{
		public string	Name;
		public int		Token;

		public TSNEPCMD( string Name, int Token )
		{
			this.Name = Name;
			this.Token = Token;
		}

		// The picklist shows an entry by its prefix
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The URI identifier codes of the NFC Forum URI record type, in token order (token = index).
	/// </summary>
	public class TURITypes : List<TSNEPCMD>
	{
		static readonly string[] Prefixes = new string[] {
			"", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:",
			"ftp://anonymous:anonymous@", "ftp://ftp.", "ftps://", "sftp://", "smb://", "nfs://",
			"ftp://", "dav://", "news:", "telnet://", "imap:", "rtsp://", "urn:", "pop:", "sip:",
			"sips:", "tftp:", "btspp://", "btl2cap://", "btgoep://", "tcpobex://", "irdaobex://",
			"file://", "urn:epc:id:", "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:",
			"urn:nfc:" };

		public TURITypes()
		{
			for (int i = 0; i < Prefixes.Length; i++)
				Add( new TSNEPCMD( Prefixes[i], i ) );
		}
	}
}
