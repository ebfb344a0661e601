/*
 * Holds the text tokens of the P2P exchange and their ASCII byte forms. The static constructor
 * builds the byte forms once, before the class is first used.
 */
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Net.MoP2P
{
	/// <summary>
	/// Summary description for Constants.
	/// </summary>
	public class Constants
	{
		public const string ACTION_AUTHENTICATE = "Telvonex.V.03";
		public const string ACTION_PING = "P";
		/// <summary>
		/// Ping and pong have the same text, so PING_BYTES and the pong token have the same bytes.
		/// </summary>
		public const string ACTION_PONG = "P";
		public const string ACTION_DISCONNECT = "D";

		public const string P2P = "[P2P]";
		/// <summary>
		/// This matches the 5 characters of P2P, "[P2P]".
		/// </summary>
		public const int    PROTOCAL_LENG = 5;
		public static readonly byte[] P2P_BYTES;

		public static readonly byte[] AUTHENTICATE_BYTES;
		public static readonly byte[] DISCONNECT_BYTES;
		public static readonly byte[] PING_BYTES;

		static Constants()
		{
			AUTHENTICATE_BYTES	= TextConverter.ToASCII(ACTION_AUTHENTICATE);
			DISCONNECT_BYTES	= TextConverter.ToASCII(ACTION_DISCONNECT);
			PING_BYTES			= TextConverter.ToASCII(ACTION_PING);
			P2P_BYTES			= TextConverter.ToASCII(P2P);
		}

		public Constants()
		{
		}
	}

}
