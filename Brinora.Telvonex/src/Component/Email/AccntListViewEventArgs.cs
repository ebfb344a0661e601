/*
 * Carries the EmailAccount that an account list event refers to. The account is set once in the
 * internal constructor and is only read afterwards.
 */
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
	internal class AccntListViewEventArgs : SmartEventArgs
	{
		private EmailAccount fAccount;
		public EmailAccount Account
		{
			get
			{
				return fAccount;
			}
		}
		
		internal AccntListViewEventArgs(EmailAccount account)
		{
			fAccount = account;
		}
	}
}
