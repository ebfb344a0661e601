using System;
using System.Net;

using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Core
{
	public class GetServerAddressThread:HttpRequestThread
	{
		private const string SERVER_RESPONSE_FIRST = "server=";
		
		private static Brinora.Telvonex.Logging.ILog Logger = Brinora.Telvonex.Logging.LogManager.GetLogger(typeof(GetServerAddressThread));
		
		private MoApp fMoApp;

		public GetServerAddressThread(MoApp moApp)
		{
			fMoApp = moApp;
		}
		
		protected override void WorkerFunc()
		{
			try
			{
				string url = "http://" + fMoApp.Setting.ServerAddr + ":8080/getSvrAddr";
				
				url =TextConverter.FromUTF8(SendHttpRequest(url,GET,null, null, null));
				if(url.Length !=0)
				{
														
					WebHeaderCollection responseHeader = new WebHeaderCollection();
					url = url + "?user=" + fMoApp.Setting.UserID;
					
					string messageTo = TextConverter.FromUTF8(SendHttpRequest(url, POST, null, null, responseHeader));

					if(messageTo.Length <= 1)
						return;
			
					if(messageTo.Substring(0,7) == SERVER_RESPONSE_FIRST)
					{
						fMoApp.Setting.ServerAddr = messageTo.Substring(7,messageTo.Length-7);
						fMoApp.Setting.IsStoredServerAddressEmpty=false;
						fMoApp.Setting.SaveToRegistry();
						
						fMoApp.Login();
					}
				}
				else
				{
					if(Logger.IsErrorEnabled)
						Logger.Error("GetServerAddress  url is empty, server addr: "+fMoApp.Setting.ServerAddr);
				}
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("GetServerAddress error 2",e);
			}
		}
	}
}
