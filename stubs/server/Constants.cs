// Stand-in for the app's server: wire constants, the same values the client defines.
namespace Brinora.Telvonex.Stubs.Server {
	public static class MessageType {
		public const int SYSTEM = 0, CHAT = 1, MOCHAT = 2, CONTACT = 3, EMAIL = 4, FILE = 5, BILLING = 6, MOCALLBACK = 7,
			RSS = 8, ORGANIZER = 9, MOORG = 10, MOORG_LOGON = 11, MOBILE_DESKTOP = 20, DESKTOP_MOBILE = 21;
	}

	public static class SysMsgType {
		public const int LOGIN = 1, LOGINRESULT = 2, LOGOUTNOTICE = 3, PINGPONG = 4, ONDELIVERYFAILURE = 5,
			CLOSECONNECTION = 6, TO_MY_MOBILE = 7, TO_MY_DESKTOP = 8, TO_MY_WEB = 9;
	}

	public static class LoginResult {
		public const int SUCCEED = 0, WRONG_USERNAME_PWD = 1, BANNED = 2, SERVER_MAXIMUM_REACHED = 3, SERVER_MAINTAINANCE = 4;
	}

	public static class UserLevel {
		public const int NORMAL = 0, VIP = 1;
	}

	public static class UserFlag {
		public const int NORMAL = 0, GIFT = 1;
	}

	public static class TopupResult {
		public const int SUCCESS = 0, FAILED_INVALID_PIN = 1, FAILED_INVALID_USERNAME = 2, FAILED_UNDER_MAINTAIN = 3;
	}
}
