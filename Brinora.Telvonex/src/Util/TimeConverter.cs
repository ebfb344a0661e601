using System;

namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// Converts the server's time stamps (seconds since 1970-01-01 UTC) and formats times for
	/// display in local time.
	/// </summary>
	public class TimeConverter
	{
		private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime TimeStampToDateTime(int timeStamp)
		{
			return EPOCH.AddSeconds(timeStamp).ToLocalTime();
		}

		public static int DateTimeToTimeStamp(DateTime dateTime)
		{
			return (int)(dateTime.ToUniversalTime() - EPOCH).TotalSeconds;
		}

		public static string DateTimeToHourMinString(DateTime dateTime)
		{
			return dateTime.ToString("HH:mm");
		}

		public static string DateTimeToMonthDayString(DateTime dateTime)
		{
			return dateTime.ToString("MM-dd");
		}

		public static bool IsToday(DateTime dateTime)
		{
			return dateTime.Date == DateTime.Today;
		}
	}
}
