/*
 * Converts between DateTime and OLE Automation dates, counted as days and fractions of a day from
 * midnight on 30 December 1899.
 */
using System;
using System.Runtime.Versioning;

namespace InTheHand
{
	/// <summary>
	/// Date and Time Related Methods
	/// </summary>
	public sealed class DateTime2
	{
		private static readonly DateTime minDate = new DateTime(100, 1, 1);
		private static readonly DateTime baseDate = new DateTime(1899, 12, 30);

		private DateTime2() { }

		/// <summary>
		/// Converts a given <see cref="System.DateTime"/> structure to it's OA date as an<see cref="System.Double"/>.
		/// </summary>
		/// <param name="dt">Date time to convert</param>
		/// <returns>an <see cref="System.Double"/></returns>
		public static double ToOADate(DateTime dt)
		{
			if (dt < minDate)
			{
				throw new OverflowException("The value of this instance cannot be " +
					"represented as an OLE Automation Date. Dates must be greater than 01/01/100 00:00");
			}

			double result = 0;

			// For example 1 January 1900 at 12:00 is 2 days and 12 hours after the base date,
			// giving 2.5.
			result = (dt - baseDate).TotalDays;
			if (result < 0)
				result = (dt.Date - baseDate).TotalDays - dt.TimeOfDay.TotalDays;

			return result;
		}

		/// <summary>
		/// Returns a <see cref="System.DateTime"/> equivalent to the specified OLE Automation Date.
		/// </summary>
		/// <param name="d">OLE Automation Date</param>
		/// <returns>A <see cref="System.DateTime"/> structure.</returns>
		public static DateTime FromOADate(double d)
		{
			// Reverses ToOADate, so 2.5 gives 1 January 1900 12:00; AddDays rounds to the nearest
			// millisecond and throws ArgumentOutOfRangeException when the result falls outside
			// DateTime's range.
			if (d < 0)
				d = Math.Truncate(d) - (d - Math.Truncate(d));
			return baseDate.AddDays(d);
		}

	}
} //ns
