using System;

namespace Brinora.Telvonex.Logging
{
	public class LogManager {	
		static LogManager() {
		}
	
		public static ILog GetLogger( System.Type classType ) {			
			FileLogger.File = new System.IO.FileInfo( @"\telvonex.log" );
			ILog logger = new FileLogger( classType );
			return logger;
		}
	}
}
