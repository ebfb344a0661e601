/*
 * Implements ILog by showing every message, whatever its level, in an error message box from
 * SmartMsgBox. All the level checks report enabled, so callers that test IsXxxEnabled always log.
 * The overloads that take an exception append its Message directly after msg.ToString() with no
 * separator. A null msg throws NullReferenceException from the ToString call.
 */
using System;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Logging
{
	public class DialogLogger : ILog
    {
        public bool IsDebugEnabled
        {
            get{return true;}
        }
        public bool IsErrorEnabled
    	{
            get{return true;}
    	}
        public bool IsFatalEnabled
    	{
            get{return true;}
    	}
        public bool IsInfoEnabled
    	{
            get{return true;}
    	}
        public bool IsWarnEnabled
    	{
            get{return true;}
    	}

        /// <summary>
        /// The class type argument is accepted but not kept, so both constructors build the same
        /// logger. Both are internal, so instances can only be created inside this assembly.
        /// </summary>
        internal DialogLogger(Type fClassType):base(){}
        internal DialogLogger():base(){}

        public void Debug (object msg)
        {
            SmartMsgBox.Error(msg.ToString()).Show();
        }
        public void Debug (object msg , Exception ex)
        {
            SmartMsgBox.Error(msg.ToString() + ex.Message).Show();
        }
        public void Info (object msg)
        {
            SmartMsgBox.Error(msg.ToString()).Show();
        }
        public void Info (object msg ,Exception ex)
        {
            SmartMsgBox.Error(msg.ToString() + ex.Message).Show();
        }
        public void Warn(object msg)
        {
            SmartMsgBox.Error(msg.ToString()).Show();
        }
        public void Warn(object msg ,Exception ex)
        {
            SmartMsgBox.Error(msg.ToString() + ex.Message).Show();
        }
        public void Error(object msg)
        {
            SmartMsgBox.Error(msg.ToString()).Show();
        }
        public void Error(object msg ,Exception ex)
        {
            SmartMsgBox.Error(msg.ToString() + ex.Message).Show();
        }
        public void Fatal(object msg)
        {
            SmartMsgBox.Error(msg.ToString()).Show();
        }
        public void Fatal(object msg ,Exception ex)
        {
            SmartMsgBox.Error(msg.ToString() + ex.Message).Show();
        }
	}
}
