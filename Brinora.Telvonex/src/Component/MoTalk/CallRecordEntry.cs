/*
 * A single call record (number, name, start time) that can be shown in a smart list, sorted and
 * stored in a table. For display it gives two text lines, number then name, and a short time
 * label. For storage the same three fields are exposed as columns by index and written to or read
 * from a stream in the same order. ToStream and FromStream must keep that order so they read back
 * what was written.
 */
using System;
using System.IO;
using System.Drawing;

using Brinora.Telvonex;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Component.MoTalk
{
  /// <summary>
  /// Summary description for CallRecord.
  /// </summary>
  public class CallRecordEntry : ISmartListEntry, IComparable, IStorable
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(CallRecordEntry));

    private string fCalledName;
    public string CalledName
    {
      set { fCalledName = value; }
      get { return fCalledName; }
    }

    private string fCalledNumber;
    public string CalledNumber
    {
      get { return fCalledNumber; }
      set { fCalledNumber = value; }
    }
  	
    private int fStartCallTime;
    public int StartCallTime
    {
		get { return fStartCallTime; }
		set { fStartCallTime = value; }
    }

    /// <summary>
    /// The number and start time together identify a record, e.g. number "555" at time 1200 gives
    /// "555_1200".
    /// </summary>
    public string Key 
    {
      get { return fCalledNumber + "_" + fStartCallTime.ToString(); }
    }
  	
    public CallRecordEntry(String calledNumber, String calledName, int startCallTime)
    {
      fCalledNumber = calledNumber;
      fCalledName = calledName;
      fStartCallTime = startCallTime;
    }

    public CallRecordEntry() : this("", "", 0)
    {}

    Image ISmartListEntry.Icon
    {
      get { return ImageResources.INSTANCE.Get("CALL_RECORD_ENTRY"); }
	  }
	
	public System.Drawing.Image SecondaryIcon
	{
      get { return AbstractImageResources.EMPTY_IMAGE; }
	  }
	
    int ISmartListEntry.NumOfTextLines
	  {
      get { return 2;}
    }
	
    /// <summary>
    /// Only indexes 0 and 1 carry text; any other index gives an empty line.
    /// </summary>
    string ISmartListEntry.LineTextAt(int index)
    {
      if ( index == 0 )
    	return fCalledNumber;
      else if ( index == 1 )
        return fCalledName;
      else
        return "";
    }

    Color ISmartListEntry.LineForeColorAt(int index)
    {
      return Color.Black;
    }
    
    /// <summary>
    /// Shows the hour and minute for a call made today, otherwise the month and day.
    /// </summary>
    string ISmartListEntry.AdditionalInfoText
    {
      get 
      { 
        DateTime dt = TimeConverter.TimeStampToDateTime(fStartCallTime);
        if ( TimeConverter.IsToday(dt) )
          return TimeConverter.DateTimeToHourMinString(dt);
        else
          return TimeConverter.DateTimeToMonthDayString(dt);
      }
    }

    Color ISmartListEntry.AdditionalInfoForeColor
    {
      get { return Color.Black; }
    }

    bool ISmartListEntry.IsCheckable
    {
      get { return false;}
    }
	
    /// <summary>
    /// Sorts by start time, earliest first: this at 100 against another at 200 returns -1. Equal
    /// times fall back to the numbers with the operands reversed, so ties go in descending number
    /// order. Null or another type returns -1.
    /// </summary>
    int IComparable.CompareTo(Object obj)
    {
      CallRecordEntry entry = obj as CallRecordEntry;
      if ( entry != null )
      {
        if ( entry.StartCallTime > StartCallTime ) 
          return -1;
        else if ( entry.StartCallTime < StartCallTime ) 
          return 1;
        else
          return entry.CalledNumber.CompareTo(CalledNumber);
      }
      else
        return -1;
    }

    public int NumOfColumn
    {
      get { return Constants.MOTALK_RECORD_COLUMNS.Length; }
    }
	
    public string TableName
    {
      get { return "MOTALK_RECORD"; }
    }

    public int[] KeyIdx
    {
      get { return Constants.MOTALK_RECORD_KEYS;}
    }

    /// <summary>
    /// Column names come from Constants.MOTALK_RECORD_COLUMNS, whose order must match the cases in
    /// DataAt.
    /// </summary>
    public string ColNameAt(int idx)
    {
      if ( idx  >= NumOfColumn ) 
        throw new MoTalkException("The given idx is out of bound");
      return Constants.MOTALK_RECORD_COLUMNS[idx];
    }
    
    /// <summary>
    /// Index 0 is the number, 1 the name and 2 the start time, matching the order used by the
    /// stream methods.
    /// </summary>
    public object DataAt(int idx)
    {
      switch ( idx )
      {
        case 0: 
          return fCalledNumber;
        case 1:
          return fCalledName;
        case 2:
          return fStartCallTime;
        default: 
          throw new MoTalkException( "The given idx is out of bound" );          
      }
    }
    
    public void FromStream(Stream stream)
    {
      if ( stream == null || !stream.CanRead )
        throw new MoTalkException("The given stream is null or not readable");
      // A read failure is logged and not rethrown, so any fields read before the failure keep
      // their new values.
      try
      {
        MoBinaryReader reader = new MoBinaryReader(stream);
        fCalledNumber = reader.ReadUTF8WithShortLen();
        fCalledName = reader.ReadUTF8WithShortLen();			
        fStartCallTime = reader.ReadInt32();
      }
      catch ( Exception e )
      {
        if ( Logger.IsErrorEnabled ) Logger.Error( "Read email in Organizer", e );
      }
    }

    public void ToStream(Stream stream)
    {
      if ( stream == null || !stream.CanWrite ) 
        throw new MoTalkException("The given stream is null or not writtable");
      // Unlike FromStream, a write failure is logged and then rethrown to the caller.
      try
      {
        MoBinaryWriter writer = new MoBinaryWriter(stream);
        writer.WriteUTF8WithShortLen(fCalledNumber);
        writer.WriteUTF8WithShortLen(fCalledName);
        writer.WriteInt32(fStartCallTime);
      }
      catch ( Exception e )
      {
        if ( Logger.IsErrorEnabled ) Logger.Error( "Read email in Organizer", e );
        throw;
      }
    }
  }
}
