/*
 * Radio link settings: version, dwIws, dwMws, acknowledgement timer, retransmit attempts and
 * resequence timer, stored as sequential ints.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Tapi
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CELLRADIOLINKINFO {
		public Int32 dwVersion;
		public Int32 dwIws;
		public Int32 dwMws;
		public Int32 dwAckTimer;
		public Int32 dwRetransmitAttempts;
		public Int32 dwResequenceTimer;
	}
}
