/*
 * Converts between OLE currency values, which are 64-bit integers holding the amount times 10,000,
 * and decimal. FromOACurrency turns 123456 into 12.3456, and ToOACurrency turns 12.34567 into
 * 123456, dropping the extra fraction; decimal.ToInt64 throws OverflowException when the scaled
 * value exceeds the long range.
 */
using System;

namespace InTheHand
{
	/// <summary>
	/// Decimal Related Methods
	/// </summary>
	public sealed class Decimal2
	{
		private Decimal2() { }

		/// <summary>
		/// Converts a currency value to a decimal value.
		/// </summary>
		/// <param name="cy">The value to convert.</param>
		/// <returns>The decimal value.</returns>
		public static decimal FromOACurrency(long cy)
		{
			//equivalent of DECIMAL.Int64 / 10^4
			return new decimal(cy) / new decimal(10000);
		}

		/// <summary>
		/// Converts a decimal value to a currency value.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <returns>The currency value.</returns>
		public static long ToOACurrency(decimal value)
		{
			//multiply by 10^4
			//then truncate anything after the decimal point + cast to a long
			return decimal.ToInt64(value * new decimal(10000));			
		}

	} //decimal2
} //ns
