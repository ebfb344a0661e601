/*
 * Defines the command names and the binary wire format of command packets sent to and from the
 * SERVER service. A CommandPacket holds an action name and named string arguments kept in a
 * Hashtable. Factory methods build the version report, logout and online-user packets. ToByte
 * encodes the action and arguments, and FromByte decodes them, plus an optional trailing payload.
 */
using System;
using System.Collections;
using System.IO;
using Brinora.Telvonex.Net.MoP2P;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Core.ServerCmd.P2P {
	public class Commands {
		public const string REPORT_MIDLET_VERSION = "ReportMIDletVersion";
		public const string ON_UPDATE_MIDLET = "OnUpdateMIDlet";
		public const string ON_DISCONNECTED = "OnDisconnected";
		public const string LOG_OUT = "Logout";
		public const string GET_ONLINE_USERS = "GetOnlineUsers";
		public const string ON_SERVER_MESSAGE = "OnServerMessage";
	}

	public class ServerMessageArg {
		public const string TITLE = "Title";
		public const string MSG = "Msg";
	}

	public class Constants {
		public const string LOCAL_VERSION = "localVersion";

		public const string SERVICE_ID = "SERVER";
		public const string DATA_ID = ".cmd.";

		/// <summary>
		/// A single route that pairs the SERVER service id with the ".cmd." data id.
		/// </summary>
		public static readonly RouteInfo[] PACKETS_ROUTE_INFO = new RouteInfo[] { new P2PRouteInfo(SERVICE_ID, DATA_ID) };
	}

	public class CommandPacket : IDataPacket {
		/// <summary>
		/// Keyed by argument name. Hashtable.Add throws on a duplicate name.
		/// </summary>
		private Hashtable fCommand;
		private String fAction;
		private byte[] fPayload;

		public static CommandPacket CreateVersionPacket(String version) {
			CommandPacket p = new CommandPacket(Commands.REPORT_MIDLET_VERSION);
			p.Add(new CommandArg(Constants.LOCAL_VERSION, version));
			return p;
		}

		public static CommandPacket CreateLogoutPacket()
		{
			return new CommandPacket(Commands.LOG_OUT);
		}

		public static CommandPacket GetOnlineUsers()
		{
			return new CommandPacket(Commands.GET_ONLINE_USERS);
		}

		public ICollection Command {
			get {
				// Values come back in Hashtable order, not in the order they were added.
				return fCommand.Values;
			}
		}

		public String Action {
			get {
				return fAction;
			}
		}

		public byte[] Payload {
			get {
				return fPayload;
			}
			set {
				fPayload = value;
			}
		}

		public CommandPacket(String action) {
			fAction = action;
			fCommand = new Hashtable();
		}

		/// <summary>
		/// Used only by FromByte, which sets the action after construction.
		/// </summary>
		private CommandPacket() {
			fCommand = new Hashtable();
		}

		public void Add(CommandArg arg) {
			fCommand.Add(arg.Name, arg);
		}

		/// <summary>
		/// Returns null when no argument has that name.
		/// </summary>
		public CommandArg GetArg(String argname) {
			if (fCommand.ContainsKey(argname))
				return (CommandArg) fCommand[argname];
			else
				return null;
		}

		public bool HasArg(String argname) {
			return fCommand.ContainsKey(argname);
		}

		/// <summary>
		/// Writes the action as UTF-8 with a byte length prefix and the argument count as one byte.
		/// Each argument follows as its name with a byte length prefix and its value with an int
		/// length prefix. The payload is not written here.
		/// </summary>
		public byte[] ToByte() {
			MemoryStream bos = new MemoryStream();
			BinaryWriter outp = new BinaryWriter(bos);
			try {
				IOUtils.WriteUTF8WithByteLeng(outp, fAction);
				IOUtils.WriteByte(outp, (byte)fCommand.Count);

				foreach (CommandArg arg in fCommand.Values) {
					IOUtils.WriteUTF8WithByteLeng(outp, arg.Name);
					IOUtils.WriteUTF8WithIntLeng(outp, arg.Value);
				}
			} catch (System.Exception e) {
				throw new CommandException("Encode failed", e);
			} finally {
				// Closing the writer also closes the MemoryStream, but ToArray still works on a
				// closed MemoryStream.
				outp.Close();
			}

			return bos.ToArray();
		}

		public static CommandPacket FromByte(byte[] data) {
			MemoryStream bis = new MemoryStream(data);
			BinaryReader inp = new BinaryReader(bis);
			CommandPacket p = new CommandPacket();
			try {
				p.fAction = IOUtils.ReadUTF8WithByteLeng(inp);
				int num = IOUtils.ReadByte(inp);
				for (int i = 0; i < num; i++) {
					String argname = IOUtils.ReadUTF8WithByteLeng(inp);
					String argval = IOUtils.ReadUTF8WithIntLeng(inp);

					// A repeated argument name makes Add throw, which is reported as a decode
					// failure.
					p.fCommand.Add(argname, new CommandArg(argname, argval));
				}

				// Bytes left after the arguments are read as a payload with an int length prefix.
				// With nothing left, Payload stays null.
				if (bis.Position < bis.Length)
					p.fPayload = IOUtils.ReadBytesWithIntLeng(inp);
			} catch (System.Exception e) {
				throw new CommandException("Decode failed", e);
			} finally {
				inp.Close();
			}

			return p;
		}
	}

	public class CommandArg {
		private String fName;
		private String fValue;

		public String Name {
			get {
				return fName;
			}
		}

		public String Value {
			get {
				return fValue;
			}
		}

		public CommandArg(String name, String value) {
			fName = name;
			fValue = value;
		}
	}
}
