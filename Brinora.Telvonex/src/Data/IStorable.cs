/*
 * Contract for a table row: indexed column names and values, key columns and a stream round trip.
 */
using System.IO;

namespace Brinora.Telvonex.Data
{
	public interface IStorable
	{
		int NumOfColumn {get;}
		string TableName {get;}
		int[] KeyIdx {get;}
		string ColNameAt (int idx);
		object DataAt (int idx);
		void ToStream (Stream stream);
		void FromStream (Stream stream);
	}
}
