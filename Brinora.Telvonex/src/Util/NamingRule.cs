namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// The user name rule of registration: 2 to 32 letters, digits, '_' or '.', starting with a
	/// letter or digit. A name given with its host ("name@host") must also be a valid address.
	/// </summary>
	public class NamingRule
	{
		public static bool IsValidUserName(string userName)
		{
			if (userName == null) return false;
			int at = userName.IndexOf('@');
			if (at >= 0 && !EmailUtils.IsValidEmail(userName)) return false;
			string name = at >= 0 ? userName.Substring(0, at) : userName;
			if (name.Length < 2 || name.Length > 32) return false;
			if (!char.IsDigit(name[0]) && !TextUtils.IsEngLetter(name[0])) return false;
			foreach (char c in name)
			{
				if (!char.IsDigit(c) && !TextUtils.IsEngLetter(c) && c != '_' && c != '.') return false;
			}
			return true;
		}
	}
}
