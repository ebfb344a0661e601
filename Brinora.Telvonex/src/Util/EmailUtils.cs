using System.Text.RegularExpressions;

namespace Brinora.Telvonex.Util
{
	public class EmailUtils
	{
		private static readonly Regex REGEX_EMAIL
			= new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");

		public static bool IsValidEmail(string email)
		{
			return email != null && REGEX_EMAIL.IsMatch(email.Trim());
		}
	}
}
