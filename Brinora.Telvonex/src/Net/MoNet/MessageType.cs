/*
 * Wire values of the MoNet protocol: packet types, system message types carried in the recipient
 * ID, login results and the account level and flag sent with a successful login.
 */
namespace Brinora.Telvonex.Net.MoNet
{
	public enum MessageType
	{
		SYSTEM = 0,
		CHAT = 1,
		MOCHAT = 2,
		CONTACT = 3,
		EMAIL = 4,
		FILE = 5,
		BILLING = 6,
		MOCALLBACK = 7,
		RSS = 8,
		ORGANIZER = 9,
		MOORG = 10,
		MOORG_LOGON = 11,
		MOBILE_DESKTOP = 20,
		DESKTOP_MOBILE = 21
	}

	public enum SysMsgType : uint
	{
		LOGIN = 1,
		LOGINRESULT = 2,
		LOGOUTNOTICE = 3,
		PINGPONG = 4,
		ONDELIVERYFAILURE = 5,
		CLOSECONNECTION = 6,
		TO_MY_MOBILE = 7,
		TO_MY_DESKTOP = 8,
		TO_MY_WEB = 9
	}

	public enum LoginResult : byte
	{
		SUCCEED = 0,
		WRONG_USERNAME_PWD = 1,
		BANNED = 2,
		SERVER_MAXIMUM_REACHED = 3,
		SERVER_MAINTAINANCE = 4
	}

	public enum UserLevel : byte
	{
		NORMAL = 0,
		VIP = 1
	}

	public enum UserFlag : byte
	{
		NORMAL = 0,
		GIFT = 1
	}
}
