namespace Brinora.Telvonex.Component.Organizer
{
	public class Unread
	{
		public const string ON = "1";
		public const string OFF = "0";
        
		public Unread()
		{
		}
	}
}
