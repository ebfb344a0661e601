using System;
using System.Net;
using System.IO;
using System.Threading;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Core
{
	public abstract class HttpRequestThread
	{
		protected const string POST = "POST";
		protected const string GET = "GET";
		protected const string DELIM = "&";
		protected const string EQUAL = "=";
		
		protected abstract void WorkerFunc();
		
		public HttpRequestThread()
		{
		}
		
		public void Start()
		{
			Thread worker = new Thread(new ThreadStart(WorkerFunc));
			worker.Start();
		}
		
		protected byte[] SendHttpRequest(string url, string method, WebHeaderCollection requestHeaders, byte[] requestBody, WebHeaderCollection responseHeaders)
		{
			HttpWebRequest hwReq = (HttpWebRequest)WebRequest.Create(url);
			if (requestHeaders != null)
				hwReq.Headers = requestHeaders;
				
			hwReq.ProtocolVersion = HttpVersion.Version11; 
			hwReq.Timeout = 30000; //30s
			hwReq.Method = method;
			hwReq.UserAgent = "telvonex";
			hwReq.Accept = "*/*";
			hwReq.KeepAlive = false;
			hwReq.AllowWriteStreamBuffering = false;
			
			if (method == POST)
			{
				hwReq.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
			}

			requestBody = requestBody == null ? TextConverter.ToUTF8("P"):requestBody;
			
			if (method == POST)
				hwReq.ContentLength = requestBody.Length;
							
			try
			{
				if (method == POST)
				{
					Stream hwSR = hwReq.GetRequestStream();				
					hwSR.Write(requestBody, 0, requestBody.Length);				
					hwSR.Close();
				}
				
				HttpWebResponse hwResp = (HttpWebResponse)hwReq.GetResponse();
				if (responseHeaders != null)
					responseHeaders.Add(hwResp.Headers);
				
				if (hwResp.ContentLength > 0)
				{
					byte[] repBytes = new byte[hwResp.ContentLength];
					Stream respStream = hwResp.GetResponseStream();
					int offset = 0;
					while (offset < repBytes.Length)
					{
						int read = respStream.Read(repBytes, offset, repBytes.Length - offset);
						if (read <= 0)
							break;
						offset += read;
					}
					hwResp.Close();
					return repBytes;
				}
				hwResp.Close();
				return new byte[0];
			}
			catch(System.Net.ProtocolViolationException e)
			{
				//C# Only...
				string exceptionMessage = e.Message;
			}
			catch (System.NotSupportedException)//"The stream does not support reading." as cannot get the http response stream
			{
				hwReq.Timeout = 1;
			}
			catch (System.Net.WebException e)
			{
				WebExceptionStatus status = e.Status;
				string exceptionMessage = e.Message;	
			}	
			catch (System.InvalidOperationException)//invalid while the request stream is being used. (the write stream.write failed) 
			{
				hwReq.Timeout = 1;
			}					
				
			return new byte[0];
		}
		
	}
}
