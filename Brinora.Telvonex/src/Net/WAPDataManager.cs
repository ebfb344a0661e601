/*
 * Holds a cookie string. The constructor calls ResetCookie, so Cookie starts at its reset value
 * rather than null.
 */
namespace Brinora.Telvonex.Net
{
	public class WAPDataManager
	{
		private string fCookie;
		public string Cookie
		{
			get
			{
				return fCookie;
			}
			set
			{
				fCookie = value;
			}
		}

		public WAPDataManager()
		{
			ResetCookie();
		}
		
		public void ResetCookie()
		{
			fCookie = "00000000000000000000000000000000";
		}
	}
}
