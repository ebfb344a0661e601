/*
 * Holds shared read-only Type objects for integer, string, boolean and byte-array types, resolved
 * by name once when the class is first used.
 */
using System;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Util
{
  public class DataTypes
  {
    public DataTypes()
    {
    }
    /// <summary>
    /// Names without an assembly resolve here because Type.GetType also searches the core library
    /// that defines these types.
    /// </summary>
    public static readonly Type BYTE = Type.GetType("System.Byte");
    public static readonly Type INT16 = Type.GetType("System.Int16");
    public static readonly Type INT32 = Type.GetType("System.Int32");
    public static readonly Type INT64 = Type.GetType("System.Int64");
    public static readonly Type UINT16 = Type.GetType("System.UInt16");
    public static readonly Type UINT32 = Type.GetType("System.UInt32");
    public static readonly Type UINT64 = Type.GetType("System.UInt64");
    public static readonly Type STRING = Type.GetType("System.String");
    public static readonly Type BOOLEAN = Type.GetType("System.Boolean");
    /// <summary>
    /// The trailing brackets ask for the one-dimensional Byte array type.
    /// </summary>
    public static readonly Type BYTE_ARR = Type.GetType("System.Byte[]");
  }
}
