namespace Brinora.Telvonex.Component.Organizer
{
	public class FollowUp
	{
		public const string ON = "1";
		public const string OFF = "0";

		public FollowUp()
		{
		}
	}
}
