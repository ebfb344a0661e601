/*
 * Each call points the shared FileLogger at telvonex.log in the temp directory and returns a new
 * logger for the type.
 */
using System;

namespace Brinora.Telvonex.Logging
{
	public class LogManager {	
		static LogManager() {
		}
	
		public static ILog GetLogger( System.Type classType ) {			
			FileLogger.File = new System.IO.FileInfo( System.IO.Path.Combine( System.IO.Path.GetTempPath(), "telvonex.log" ) );
			ILog logger = new FileLogger( classType );
			return logger;
		}
	}
}
