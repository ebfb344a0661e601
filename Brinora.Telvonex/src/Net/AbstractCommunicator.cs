using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Native.Net;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;
namespace Brinora.Telvonex.Net
{
	/// <summary>
	/// The Super class of all communicators
	/// </summary>
	public abstract class AbstractCommunicator : ICommunicator, IDisposable
	{
		public abstract Protocal Protocal { get; }
		public abstract byte[] GenPasskey(string userName, string pwd);

		protected abstract void SendPingPacket();
		protected abstract byte[] CreatePingPacket();
		protected abstract byte[] CreateAuthenticatePacket(byte[] passKey);
		protected abstract byte[] CreateLogoutPacket();
		

		protected abstract void OnDataReceived(byte[] data, int len);
		protected abstract void OnAuthenticateResultRecved(byte[] data, int len);
		protected abstract ILog ChildLogger { get; }
		private ILog Logger
		{
			get
			{
				return ChildLogger;
			}
		}
		#region traffic monitor
		/// <summary>
		/// called when data traffic go through
		/// </summary>
		public event CommunicatorEventHandler TrafficChanged;
		/// <summary>
		/// indicate the maximum data packet length that this client can accept
		/// if the length of incoming data packet is longer than this length, it will
		/// considered data corruption and response accordingly
		/// </summary>
		public int MaxDataPacketLen
		{
			get { return fMaxPacketDataLen; }
			set {fMaxPacketDataLen = value;}
		}
		/// <summary>
		/// Current data traffic by far
		/// </summary>
		public int DataTraffic
		{
			get { return fDataTraffic; }
		}
		#endregion

		#region status access properties
		/// <summary>
		/// indicate the status of this communicator.
		/// </summary>
		public CommunicatorStatus Status
		{
			get { return fStatus; }
		}
		/// <summary>
		/// indicate whether the communicator is offline
		/// </summary>
		public bool IsOffline
		{
			get { return fStatus == CommunicatorStatus.OFFLINE || fStatus == CommunicatorStatus.NETWORK_NOT_AVAILABLE; }
		}
		/// <summary>
		/// indicate whether the communicator is connected to the server and online.
		/// </summary>
		public bool IsOnline
		{
			get { return fStatus == CommunicatorStatus.ONLINE; }
		}
		/// <summary>
		/// indicate whether the Communicator is trying to login to the server.
		/// </summary>
		public bool IsLoginingToServer
		{
			get { return fStatus == CommunicatorStatus.CONNECTING || fStatus == CommunicatorStatus.TO_AUTHENTICATE; }
		}

		#endregion
		/// <summary>
		/// Latest result from the server's authentication
		/// </summary>
		protected AuthenticateResult AuthenticateResult
		{
			get { return fAuthenticationResult; }
			set { fAuthenticationResult = value; }
		}
		/// <summary>
		/// Mobile Phone's Operating System 
		/// </summary>
		protected MoApp Platform
		{
			get
			{
				return MoApp.INST;
			}
		}
		#region Constructors and Destructors

		/// <summary>
		/// Constructor for the AbstractCommunicator class. It initialize all necessary data fields.
		/// </summary>
		public AbstractCommunicator()
		{
			fLastPingTime = -1;
			fGPRSConnMgr = new ConnectionManager();
			fGPRSConnMgr.ConnectionStatusChanged += new EventHandler(OnGPRSConnMgrConnectionStateChanged);
			fMaxPacketDataLen = Constants.MAX_NETWORK_DATA_LEN;//=2^20 =1M
			fStatusListeners = new ArrayList();
			fP2PProcessors = new Hashtable(20);
			fRS232ConnectedTime = 0;

			fAuthenticationResult = AuthenticateResult.NEED_AUTHENTICATE;
			fStatus = CommunicatorStatus.OFFLINE;
			fDataTraffic = 0;
			fWriting = false;
			fPingTimer = new Timer(new TimerCallback(PingTimerFunc), null, System.Int32.MaxValue, System.Int32.MaxValue);
			fDisposed = false;
			fPackets = new Queue();
			fPendingPacketSignal = new AutoResetEvent(false);
			fRS232ConnectedEvent = new NamedEvent(false, Native.EventResetMode.AutoReset, "telvonex_rs232Conn");
			Notify.SetEventAtEvent(fRS232ConnectedEvent, NotificationEvent.RS232Detected);
			new Thread(new ThreadStart(OnRS232Connected)).Start();
            fWAPDataManager = new WAPDataManager();
		}
		/// <summary>
		/// Finalizer
		/// </summary>
		~AbstractCommunicator()
		{
			Dipose(false);
		}
		/// <summary>
		/// Dispose the resource takes by this object
		/// </summary>
		public void Dispose()
		{
			Dipose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// controls the dispose of object
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dipose(bool disposing)
		{
			if(fDisposed)return;

			try
			{
				Disconnect();
				fDisposed = true;
				fRS232ConnectedEvent.Set();
				fPendingPacketSignal.Set();
				fPingTimer.Dispose();
                if (fWAPTimer != null) fWAPTimer.Dispose();
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Disposing", e);
			}
		}

		#endregion //Constructors

		private void OnRS232Connected()
		{
			while(!fDisposed)
			{
				fRS232ConnectedEvent.WaitOne();
				fRS232ConnectedTime = Environment.TickCount;
			}
		}
		#region Status Listeners
		/// <summary>
		/// Register a ICommunicatorStatusListener to this object
		/// </summary>
		/// <param name="listener">Listener to be registered</param>
		public void RegisterStatusListener(ICommunicatorStatusListener listener)
		{
			lock(fStatusListeners.SyncRoot)
			{
				if(listener != null && !fStatusListeners.Contains(listener))
					fStatusListeners.Add(listener);
			}
		}
		/// <summary>
		/// Remove a ICommunicatorStatusListener from this object
		/// </summary>
		/// <param name="listener">Listener to be removed</param>
		public void RemoveStatusListener(ICommunicatorStatusListener listener)
		{
			lock(fStatusListeners.SyncRoot)
			{
				if(listener != null && fStatusListeners.Contains(listener))
					fStatusListeners.Remove(listener);
			}
		}
		#endregion //Status Listeners

		#region P2P Communication
		/// <summary>
		/// Register an IPacketProcessor to this communicator, and this will enable this processor
		/// be the destination of receiving packets
		/// </summary>
		/// <param name="processor">Processor to be registered</param>
		public void RegisterProcessor(IPacketProcessor processor)
		{
			if(processor.Protocal != this.Protocal)
			{
				throw new IncompatibleProtocalException(this.Protocal, processor.Protocal);
			}
			lock(fP2PProcessors.SyncRoot)
			{
				RouteInfo[] ris = processor.GetPacketsRouteInfo();
				for(int i = 0; i < ris.Length; i++)
				{
					object key = ris[i];
					if(fP2PProcessors.ContainsKey(key))
						fP2PProcessors.Remove(key);
					fP2PProcessors.Add(key, processor);
				}
			}
		}
		/// <summary>
		/// Remove an IPacketProcessor from this object, and this will cause the processor
		///  not to be the destination of some packets
		/// </summary>
		/// <param name="processor">Processor to be removed</param>
		public void RemoveProcessor(IPacketProcessor processor)
		{
			if(processor.Protocal != this.Protocal)
			{
				throw new IncompatibleProtocalException(this.Protocal, processor.Protocal);
			}
			lock(fP2PProcessors.SyncRoot)
			{
				RouteInfo[] ris = processor.GetPacketsRouteInfo();
				for(int i = 0; i < ris.Length; i++)
				{
					object key = ris[i];
					if(fP2PProcessors.ContainsKey(key))
						fP2PProcessors.Remove(key);
				}
			}
		}
		/// <summary>
		/// Dispatch a packet to the destination.. The destination is determined by
		/// the "RouteInfo" mapping. If no destination is found, then discard the packet
		/// without any notification. 
		/// <para/>
		/// Usually this method shall NOT be called by third party programs
		/// </summary>
		public void DispatchPacket(IPacket packet)
		{
			IPacketProcessor processor = (IPacketProcessor)fP2PProcessors[packet.RouteInfo];
			if(processor != null)
			{
				processor.Process(packet);
			}
		}
		#endregion //P2P Communication

		#region Connection
		/// <summary>
		/// Check whether the device has established a Network connection.
		/// </summary>
		/// <returns>Return true when a network connection is established, and false otherwise.</returns>
		public bool HasNetworkConnection()
		{
			bool res = false;
			try
			{
				res = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
			}
			catch(Exception )
			{
			}
			return res;
		}

		/// <summary>
		/// Start to establish a network connection
		/// </summary>
		/// <returns>true if a network connection is established.</returns>
		public bool ConnectToNetwork()
		{
			if(fDisposed)return false;

			if(HasNetworkConnection()) return true;

			while(fRS232ConnectedTime + Constants.ACTIVE_SYNC_WAIT > Environment.TickCount)
			{
				Thread.Sleep(500);
                if(fDisposed)return false;
				if(HasNetworkConnection()) return true;
				if(Logger.IsDebugEnabled)
					Logger.Debug("Waiting Active Sync to connect " +fRS232ConnectedTime + " + " + Constants.ACTIVE_SYNC_WAIT + " >" + Environment.TickCount);
			}
			bool bIsConnected = false;
			try
			{
				Guid[] connections;
                if (Brinora.Telvonex.Core.MoApp.INST.Setting != null && Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP")
                    connections = new Guid[] { ConnectionManager.IID_DestNetWAP };
                else
				    connections = new Guid[] { ConnectionManager.IID_DestNetInternet };
				foreach(Guid conn in connections)
				{
					int now = Environment.TickCount;//store the current time
					fGPRSConnMgr.Connect(conn, false, ConnectionMode.Asynchronous);//make a asynchronous connection, so the current code will not be blocked.
					while(!bIsConnected)
					{
						Thread.Sleep(50);
						if(fDisposed)
						{
							break;
						}
						if(fGPRSConnMgr.Status == ConnectionStatus.Connected)
						{
							bIsConnected = true;
						}
						else
						{
							//timeout determines how many milli seconds we will attempt to connect. If after timeout mille seconds, connection has not established, then we'll disconnect
							if(Environment.TickCount - now > Constants.CONNECTION_TIME_OUT)
							{
								if(Logger.IsDebugEnabled)
									Logger.Debug("unable to connect, status " + fGPRSConnMgr.Status);
								fGPRSConnMgr.Disconnect();
								break;
							}
						}
					}
					if(bIsConnected)
					{
						if(Logger.IsInfoEnabled)
							Logger.Info("Connection established");
					}
				}
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Error while connecting to GPRS",e);	
			}
			return HasNetworkConnection();
		}
		/// <summary>
		/// Disconnect from a network connection
		/// </summary>
		public void DisconnectFromNetwork()
		{
			new Thread(new ThreadStart(DisconnectGPRSProc)).Start();
		}
		/// <summary>
		/// Thread to disconnect GPRS
		/// </summary>
		private void DisconnectGPRSProc()
		{
			RasConnection[]	connections;
			try { connections = Ras.RasEnumConnections(); } catch(Exception) { return; }
			for(int i = 0; i < connections.Length; i++)
			{
				try
				{
					Ras.RasHangUp(connections[i].hRasConn); 
				}
				catch(Exception ){}
			}
		}

		private void OnGPRSConnMgrConnectionStateChanged(Object sender, EventArgs e)
		{
			if(Logger.IsDebugEnabled)
				Logger.Debug("OnGPRSConnMgrConnectionStateChanged "+ fGPRSConnMgr.Status);
			switch(fGPRSConnMgr.Status)
			{
				case ConnectionStatus.Disconnected:
				case ConnectionStatus.ConnectionFailed:
				case ConnectionStatus.ConnectionCancelled:
				case ConnectionStatus.ConnectionDisabled:
				case ConnectionStatus.NoPathToDestination:
				case ConnectionStatus.PhoneOff:
				case ConnectionStatus.ConnectionLinkFailed:
					fGPRSConnMgr.Disconnect();
					break;
			}
		}
		/// <summary>
		/// Connect current communicator to a server. If it has the necessary network connection, then ignore the second step.
		/// </summary>
		/// <param name="serverAddr">server IP or DNS</param>
		/// <param name="port">Port on the server to connect to</param>
		/// <param name="ssl">whether or not we shall use SSL when connecting. Should
		/// always be false now, unless we add this in the future</param>
		/// <returns></returns>
		public bool Connect(string serverAddr, int port, bool ssl)
		{
            bStopWAPImmediately = false;
			fSSL = ssl;
            if (fSSL)
            {
                throw new NetworkException("SSL is not implemented");
            }
			try
			{
				ChangeStatus(CommunicatorStatus.CONNECTING);
				if(!HasNetworkConnection())
				{
					if(Logger.IsInfoEnabled)
						Logger.Info("No network connection, trying to establish");
					if(!ConnectToNetwork())
					{
						ChangeStatus(CommunicatorStatus.NETWORK_NOT_AVAILABLE);
						return false;
					}
				}
				else
				{
					try
					{
						if(Logger.IsInfoEnabled)
							Logger.Info("Network connection detected " + Dns.GetHostName() + Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString());
					}
					catch(Exception)
					{
					}
				}
				CloseNetworkStream(); // if there is anything, close it

                if (Brinora.Telvonex.Core.MoApp.INST.Setting != null && Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "Internet")
                {
                    if (Logger.IsInfoEnabled)
                        Logger.Info("Start to open socket");
                    IPAddress ipAddress = null;
                    try { ipAddress = IPAddress.Parse(serverAddr); } catch (Exception) { }
                    try
                    {
                        lock (fStreamLock)
                        {

                            fTCPClient = new TcpClient();
                            if (ipAddress != null) fTCPClient.Connect(ipAddress, port);
                            else fTCPClient.Connect(serverAddr, port);
                            if (Logger.IsInfoEnabled)
                                Logger.Info("TCP Connection established " + serverAddr + " " + port);
                            fStream = fTCPClient.GetStream();
                            if (Logger.IsInfoEnabled)
                                Logger.Info("stream opened " + serverAddr + " " + port);
                        }
                    }
                    catch (System.Exception e)
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.Error("Can't open stream ", e);
                        ChangeStatus(CommunicatorStatus.OFFLINE);
                        return false;
                    }
                }
				ChangeStatus(CommunicatorStatus.TO_AUTHENTICATE);
				return true;
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Connection error ", e);
				ChangeStatus(CommunicatorStatus.OFFLINE);
				return false;
			}
		}
		/// <summary>
		/// Using the specific passKey to make authentication with the servers
		/// </summary>
		/// <param name="passKey">Encrypted pass phrase</param>
		/// <returns>Authentication result</returns>
		public AuthenticateResult Authenticate(byte[] passKey)
		{
			int analyzingTime = Environment.TickCount;
			fAuthenticationResult = AuthenticateResult.TIMEOUT;
			//Create and send authentication packet
			if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP")
				SendReceiveHttp(CreateAuthenticatePacket(passKey), true, true);
			else
				DoSend(CreateAuthenticatePacket(passKey));
			//Wait for the response, else timeout
			while(Environment.TickCount - analyzingTime < Constants.AUTHENTICATION_TIME)
			{
				if(fAuthenticationResult != AuthenticateResult.TIMEOUT)
				{
					break;
				}
				Thread.Sleep(500);
			}
			if(fAuthenticationResult == AuthenticateResult.SUCCEEDED)
			{
				ChangeStatus(CommunicatorStatus.ONLINE);
			}
			else
			{
				ChangeStatus(CommunicatorStatus.OFFLINE);
			}
			return fAuthenticationResult;
		}
		/// <summary>
		/// Disconnect from the server
		/// </summary>
		public void Disconnect()
		{
			fReadThread = null; // the reader leaves: the server's close after the notice is no error for it to report
			Thread logout = new Thread(new ThreadStart(SendLogoutPacketThread));
			logout.Start();
			logout.Join(3000); // let the notice go out before OFFLINE closes the stream
			ChangeStatus(CommunicatorStatus.OFFLINE);
		}
		/// <summary>
		/// Send logout packet in a separated thread
		/// </summary>
		public void SendLogoutPacketThread()
		{
			if(IsOnline || IsLoginingToServer)
			{
				if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP")
					SendReceiveHttp(CreateLogoutPacket(), true, false);
				else
					DoSend(CreateLogoutPacket());
				fGPRSConnMgr.Disconnect();
			}
		}
		#endregion //Connection

		/// <summary>
		/// Send data packet in a nonblock way.
		/// </summary>
		/// <param name="packet">Packet to be sent</param>
		public void Send(IDataPacket packet)
		{
			lock(fPackets.SyncRoot)
			{
				fPackets.Enqueue(packet);
			}
            
			fPendingPacketSignal.Set();
        }
		/// <summary>
		/// Send data packet in a block way.
		/// </summary>
		/// <param name="packet">Packet to be sent</param>
		public void SendBlocking(IDataPacket packet)
		{
			SendBlocking(packet.ToByte());
		}
		/// <summary>
		/// Send data packet in a block way.
		/// </summary>
		/// <param name="data">data to send</param>
		public void SendBlocking(byte[] data)
		{
			try
			{
				if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP")
					SendReceiveHttp(data, true, true);
				else
					DoSend(data);
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Blocking send: ", e);
			}
		}
		/// <summary>
		/// Called when the server's response of ping request is recved.
		/// </summary>
		protected void PongRecved()
		{
			fLastPingTime = -1;
		}
		#region IO
		object fStreamLock = new object();
		/// <summary>
		/// Send data to the server in a thread blocking way
		/// </summary>
		/// <param name="data">Data to be sent</param>
		private void DoSend(byte[] data)
		{
			if(data == null) throw new NetworkException("The given data is null");
			if(fStatus == CommunicatorStatus.OFFLINE) return;
			if(fStream == null) return;
			
			try
			{
				fWriting = true;
				UpdateTraffic(data.Length);
				lock (fStreamLock) // a frame's length and body go out together, whichever thread sends
				{
					BinaryWriter writer = new BinaryWriter(fStream);
					writer.Write(IPAddress.HostToNetworkOrder(data.Length));
					writer.Write(data);
					writer.Flush();
				}
                
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("write stream error", e);
				ChangeStatus(CommunicatorStatus.OFFLINE);
			}
			finally
			{
				fWriting =false;
			}
		}

		/// <summary>
		/// Receive data packet from the server
		/// </summary>
		private void DoRead()
		{
			int addressCurPos = 0;
			int dataPosition = 0;//current position in the packet
			int dataLen = 0;//the length of the packet
			byte[] headLen = new byte[4];
			byte[] data = new byte[0];

            while (((int)fStatus == (int)CommunicatorStatus.ONLINE || fStatus == CommunicatorStatus.TO_AUTHENTICATE) 
                && fStream != null && !bStopReadThread && fReadThread == Thread.CurrentThread)
			{
				try
				{
					if (fStream.DataAvailable)
					{
						if(dataLen == 0)//if the packet length is undertermined, then read it first
						{
							addressCurPos += fStream.Read(headLen, addressCurPos, 4-addressCurPos);
							if (addressCurPos >= 4)
							{
								dataLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(headLen, 0));
								dataPosition = 0;
								addressCurPos = 0;

								if(dataLen >= fMaxPacketDataLen || dataLen < 0)
								{
									dataLen = 0;
								}
								else
								{
									if(data.Length < dataLen)
									{
										data = new byte[dataLen];
									}
								}
							}
						}
						else
						{
							if (dataPosition < dataLen)
							{
								dataPosition += fStream.Read(data, dataPosition, dataLen-dataPosition);
							}
							
							if(bStopReadThread)
								return;
							if (dataPosition == dataLen)
							{
								if(Logger.IsInfoEnabled)
									Logger.Info("Data received: " + dataLen);
								UpdateTraffic(dataLen);
								try
								{
									if(fStatus == CommunicatorStatus.TO_AUTHENTICATE)
									{
										OnAuthenticateResultRecved(data, dataLen);
									}
									else
									{
										OnDataReceived(data, dataLen);
									}
								}
								catch(Exception e)
								{
									if(Logger.IsErrorEnabled)
										Logger.Error("Error Processing Packet", e);
								}
								dataLen = 0;
							}
						}
					}
					if(bStopReadThread)
						return;
					if(!fStream.DataAvailable)
					{
						// readable with nothing to read: the server closed the connection
						if(fTCPClient != null && fTCPClient.Client.Poll(0, SelectMode.SelectRead) && fTCPClient.Available == 0)
							throw new IOException("Connection closed by the server");
						Thread.Sleep(Constants.READ_INTERVAL);
					}

				}
				catch(Exception e)
				{
					if(e.InnerException is SocketException)
					{
						if(Logger.IsErrorEnabled)
							Logger.Error("Error reading socket " + ((SocketException)(e.InnerException)).ErrorCode);
					}
					else
					{
						Logger.Error("Error reading network stream: ", e);
					}
					if(fReadThread == Thread.CurrentThread) // not a reader that Disconnect or a newer connection took over from
						ChangeStatus(CommunicatorStatus.OFFLINE);
					return;
				}
			}
		}
		#endregion //IO

        public void StartWorkerThread()
        {
            if (Brinora.Telvonex.Core.MoApp.INST.Setting == null) {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Can not set connection type");
                }
            else if (fWriteThread != null)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("fWriteThread != null, not start write thread");
            }
            else
            {
                if (Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP")
                {
                    if (Logger.IsInfoEnabled)
                        Logger.Info("Connection: WAP");
                    fWAPDataManager.ResetCookie();
                    fWriteThread = new Thread(new ThreadStart(RunHttp));
                    if (fWAPTimer == null) fWAPTimer = new Timer(new TimerCallback(WapTimerFunc), null, Constants.WAP_TIMER_INTERVAL_FAST, Constants.WAP_TIMER_INTERVAL_FAST);
                    else ChangeWapTimerInterval(Constants.WAP_TIMER_INTERVAL_FAST, Constants.WAP_TIMER_INTERVAL_FAST);
                }
                else
                {
                    if (Logger.IsInfoEnabled)
                        Logger.Info("Connection: Internet");
                    fWriteThread = new Thread(new ThreadStart(SendWorkerFunc));
                    if (fWAPTimer != null)
                    {
                        fWAPTimer.Dispose();
                        fWAPTimer = null;
                    }
                }
                bStopWriteThread = false;
                fWriteThread.Start();
            }
        }

		/// <summary>
		/// Change the interval of the WAP polling timer
		/// </summary>
		/// <param name="dueTime">Delay before the next tick</param>
		/// <param name="period">Interval between ticks</param>
		public void ChangeWapTimerInterval(int dueTime, int period)
		{
			if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP" && fWAPTimer != null)
			{
				if(Logger.IsInfoEnabled)
					Logger.Info("ChangeWapTimerInterval, dueTime = " + dueTime + " period = " + period);
				fWAPTimer.Change(dueTime, period);
				fWAPTimerDuration = period;
			}
		}

		Object fWapConnectionLock = new object();
		/// <summary>
		/// Sends and receives packets via WAP
		/// </summary>
		private void SendReceiveHttp(byte[] data, bool bNeedLength, bool bNeedResponse)
		{
            if (bStopWAPImmediately) return;

			string url = "http://" + Brinora.Telvonex.Core.MoApp.INST.Setting.ServerAddr + ":8080/";
			if(data == null) return;
			byte[] responseBody = null;
			MemoryStream requestInBytes;
			bool success = false;
			int tryTimes = this.Status == CommunicatorStatus.ONLINE? 4 : 1;
			lock(fWapConnectionLock)
			{
				while(!success && tryTimes > 0)
				{
					try
					{
						if(bNeedLength)
						{
							requestInBytes = new MemoryStream(data.Length+4);
							BinaryWriter dataInBytes = new BinaryWriter(requestInBytes);
							dataInBytes.Write(IPAddress.HostToNetworkOrder(data.Length));
							dataInBytes.Write(data);
							responseBody = SendHttpRequest(url, requestInBytes.ToArray(), bNeedResponse);
						}
						else
							responseBody = SendHttpRequest(url, data, bNeedResponse);
						success = true;
					}
					catch(Exception)
					{
						success = false;
						tryTimes--;
						if(Logger.IsDebugEnabled)
							Logger.Debug("Retry HTTP: "+ tryTimes);
					}
				}
			}
			if(!success && tryTimes <= 0)
			{
				if(Status == CommunicatorStatus.ONLINE)
					ChangeStatus(CommunicatorStatus.OFFLINE);
			}
			else
			{
				if(!bNeedResponse) return;
				try
				{
					requestInBytes = new MemoryStream(responseBody);
					BinaryReader br = new BinaryReader(requestInBytes);
					while(requestInBytes.CanRead && requestInBytes.Position < requestInBytes.Length)
					{
						byte[] reponse = IOUtils.ReadBytesWithIntLeng(br);
						if(Logger.IsDebugEnabled)
							Logger.Debug("Receive packet via WAP, size = " + reponse.Length);
						if(reponse.Length == 0)
						{
							break;
						}
                        if (fStatus == CommunicatorStatus.TO_AUTHENTICATE) OnAuthenticateResultRecved(reponse, reponse.Length);
                        else OnDataReceived(reponse, reponse.Length);
					}
				}
				catch(Exception e)
				{
					if(Logger.IsErrorEnabled)
						Logger.Error("SendReceiveHttp", e);
				}
				finally
				{
				}
			}
		}
		protected byte[] SendHttpRequest(string url, byte[] requestBody, bool bNeedResponse)
		{
            if (bStopWAPImmediately) return new byte[0];

			bool bIngore = false;
			try
			{
				// Create the request
				HttpWebRequest request=(HttpWebRequest)WebRequest.Create(url);
				// Set the method of request
				request.Method = "POST";
				request.Headers.Add("mrgkie", fWAPDataManager.Cookie);
				// Set the mime types that are accepted in response. */ 
				request.Accept="*/*";
				// Set the content-type
				request.ContentType="application/octet-stream";
				// Set the cache policy for the request /
				request.Headers.Add("Cache-Control", "no-cache");
				request.Timeout = Constants.CONNECTION_TIME_OUT;
				request.KeepAlive = false;
				request.ContentLength = requestBody.Length;
				if(bStopWriteThread)
				{
					request.Abort();
					return new byte[0];
				}
				if(Logger.IsDebugEnabled)
					Logger.Debug("Begin GetRequestStream");

				Stream dataStream = request.GetRequestStream();
				dataStream.Write(requestBody, 0, requestBody.Length);
				dataStream.Close();
				if(Logger.IsDebugEnabled)
					Logger.Debug("Sent packet via WAP, size = " + request.ContentLength);
                if (!bNeedResponse)
                {
                    request.Abort();
                    bStopWAPImmediately = true;
                    return new byte[0];
                }
				if(bStopWriteThread)
				{
					request.Abort();
					return new byte[0];
				}
				if(request.ContentLength > 17) 	// 17 is the length of an empty packet.
				{
					UpdateTraffic((int)request.ContentLength);
					bIngore = false;
				}
				else
				{
					bIngore = true;
				}

				// Get the response.
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				// Get the cookie set from the response
				string cookie = response.Headers.Get("Set-mrgkie");
				if(! AbstractStringResources.IsEmptyString(cookie) && fWAPDataManager.Cookie != cookie)
					fWAPDataManager.Cookie = cookie;
				if(response.ContentLength > fMaxPacketDataLen)
				{
					if(Logger.IsErrorEnabled)
						Logger.Error("Response content length exceeds limit: " + response.ContentLength);
					response.Close();
					return new byte[0];
				}
				if(response.ContentLength > 0)
				{
					byte[] responseBody = ReadDataFromStream(response.GetResponseStream(), (int)response.ContentLength);

					if(response.ContentLength > 13) //13 is the length of an empty packet with out the first length written.
						UpdateTraffic((int)response.ContentLength);
					response.Close();
					return responseBody;
				}
				else
				{
					response.Close();
					return new byte[0];
				}
			}
			catch (ProtocolViolationException e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("ProtocolViolationException in SendHttpRequest", e);
				throw e;
			}
			catch (NotSupportedException e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("NotSupportedException in SendHttpRequest", e);
				throw e;
			}
			catch (WebException e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("WebException in SendHttpRequest, Status: " + e.Status);
				if(e.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse response = (HttpWebResponse)e.Response;
					if(Logger.IsErrorEnabled && response != null)
					{
						Logger.Error("Status code :" + response.StatusCode + " Status des :" + response.StatusDescription + " Server: " + response.Server + " Content length: " + response.ContentLength);
					}
					if(response != null) response.Close();
				}
				if(! bIngore) throw e;
			}
			catch (InvalidOperationException e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("InvalidOperationException in SendHttpRequest", e);
				throw e;
			}
			catch (Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Exception in SendHttpRequest", e);
				throw e;
			}
			return new byte[0];
		}
		/// <summary>
		/// Read the data from a stream
		/// </summary>
		/// <param name="stream">Stream to be read from</param>
		/// <param name="dataLen">length expected</param>
		/// <returns>data read from the stream, if error occurs, byte[] with length 0 is returned--no exception thrown</returns>
		private byte[] ReadDataFromStream(Stream stream,  int dataLen)
		{
			int dataPosition = 0;//current position in the packet
			byte[] data = new byte[dataLen];//the length of the packet

			while (((int)fStatus == (int)CommunicatorStatus.ONLINE || fStatus == CommunicatorStatus.TO_AUTHENTICATE) && stream != null)
			{
				try
				{
					if (dataPosition < dataLen)
					{
						int read = stream.Read(data, dataPosition, dataLen-dataPosition);
						if (read == 0) throw new EndOfStreamException("The response ended before its content length");
						dataPosition += read;
					}
					if (dataPosition == dataLen)
					{
						return data;
					}
				}
				catch(Exception e)
				{
					if(e.InnerException is SocketException)
					{
						if(Logger.IsErrorEnabled)
							Logger.Error("Error reading socket " + ((SocketException)(e.InnerException)).ErrorCode);
					}
					else
					{
						Logger.Error("ReadDataFromStream " , e);
					}
					ChangeStatus(CommunicatorStatus.OFFLINE);
					break;
				}
			}
			return new byte[0];
		}
		#region status
		object fStatusLock = new object();
		/// <summary>
		/// Change the communicator's status
		/// </summary>
		/// <param name="status">New status</param>
		private void ChangeStatus(CommunicatorStatus status)
		{
			if(!fDisposed)
			{
				fLastPingTime = -1;
				lock(fStatusLock)
				{
					if(fStatus == status)return;
					fStatus = status;
					switch(fStatus)
					{
						case CommunicatorStatus.OFFLINE:
						case CommunicatorStatus.NETWORK_NOT_AVAILABLE:
							fPingTimer.Change(System.Int32.MaxValue, System.Int32.MaxValue);
							if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP" && fWAPTimer != null)
							{
								fWAPTimer.Dispose();
								fWAPTimer = null;
							}
							CloseNetworkStream();
							CloseWriteThread();
							break;
						case CommunicatorStatus.ONLINE:
							fPingTimer.Change(Constants.PING_PONG_INTERVAL, Constants.PING_PONG_INTERVAL);
							if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP" && fWAPTimer != null)
								ChangeWapTimerInterval(Constants.WAP_TIMER_INTERVAL, Constants.WAP_TIMER_INTERVAL);
							fPendingPacketSignal.Set();
							break;
						case CommunicatorStatus.TO_AUTHENTICATE:
						if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType != "WAP")
						{
							bStopReadThread = false;
							fReadThread = new Thread(new ThreadStart(DoRead));
							fReadThread.Start();
						}
							break;
						case CommunicatorStatus.CONNECTING:
							break;
					}
					OnStatusChanged();
				}
			}
		}

		/// <summary>
		/// Notify all the ICommunicatorStatusListener the status change
		/// </summary>
		private void OnStatusChanged()
		{
			lock(fStatusListeners.SyncRoot)
			{
				CommunicatorStatus status = fStatus;
				object[] listeners = new Object[fStatusListeners.Count];
				fStatusListeners.CopyTo(listeners);
				for(int i = 0; i < listeners.Length; i++)
				{
					try
					{
						ICommunicatorStatusListener l = listeners[i] as ICommunicatorStatusListener;
						if(l != null)l.CommunicatorStatusChanged(this, status);
					}
					catch(Exception e)
					{
						if(Logger.IsErrorEnabled)
							Logger.Error("On status changed", e);
					}
				}
			}
		}

		#endregion //status
		#region Thread windup
		/// <summary>
		/// Close writer thread
		/// </summary>
		private void CloseWriteThread()
		{
			bStopWriteThread = true;
			fPendingPacketSignal.Set();
			if(fWriteThread != null)
			{
				fWriteThread = null;
			}
		}
		/// <summary>
		/// Close the network stream
		/// </summary>
		private void CloseNetworkStream()
		{
			try
			{
				lock(fStreamLock)
				{
					if(fTCPClient != null)
					{
						fTCPClient.Close();
						fTCPClient = null;
					}
					bStopReadThread = true;
					if(fReadThread != null)
					{
						fReadThread = null;
					}
					if(fStream != null)
					{
						fStream.Close();
						fStream = null;
					}
				}
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Closing socket", e);
			}
		}
		#endregion //Thread windup
		#region Workers
		/// <summary>
		/// Thread to send waiting packets
		/// </summary>
		private void SendWorkerFunc()
		{
			while(!fDisposed && !bStopWriteThread)
			{
				try
				{
					if(fPackets.Count == 0 || ! IsOnline)
						fPendingPacketSignal.WaitOne();
					if(bStopWriteThread || fWriteThread != Thread.CurrentThread) { fPendingPacketSignal.Set(); return; } // a writer left from an earlier connection hands on the signal it took
					if(fDisposed)return;
					if(fPackets.Count == 0 || ! IsOnline)
					{
						continue;
					}
					IDataPacket packetToSend;
					lock(fPackets.SyncRoot)
					{
						packetToSend = (IDataPacket)fPackets.Dequeue();
					}
					byte[] data = packetToSend.ToByte();
					if(data == null)
					{
						continue;
					}
					if(bStopWriteThread) return;
					DoSend(data);
				}
				catch(Exception e)
				{
					if(Logger.IsErrorEnabled)
						Logger.Error("Error while thread sending", e);
				}
			}
		}
		private void RunHttp()
		{
			int queryCount = 0;
			while(!fDisposed && !bStopWriteThread)
			{
				try
				{
					if(fPackets.Count == 0 || ! IsOnline)
						fPendingPacketSignal.WaitOne();
					if(bStopWriteThread || fWriteThread != Thread.CurrentThread) { fPendingPacketSignal.Set(); return; }
					if(fDisposed)return;
					MemoryStream requestInBytes = new MemoryStream(4);
					BinaryWriter dataInBytes = new BinaryWriter(requestInBytes);
					if(fPackets.Count == 0)
					{
						if(!(fStatus == CommunicatorStatus.ONLINE))
						{
							continue;
						}
						byte[] pPacket = CreatePingPacket();
						dataInBytes.Write(IPAddress.HostToNetworkOrder(pPacket.Length));
						dataInBytes.Write(pPacket);
					}
					else
					{
						lock(fPackets.SyncRoot)
						{
							while(fPackets.Count > 0)
							{
								IDataPacket p = (IDataPacket)fPackets.Dequeue();
								byte[] buf = p.ToByte();
								if(buf == null)
								{
									byte[] pPacket = CreatePingPacket();
									dataInBytes.Write(IPAddress.HostToNetworkOrder(pPacket.Length));
									dataInBytes.Write(pPacket);
									continue;
								}
								dataInBytes.Write(IPAddress.HostToNetworkOrder(buf.Length));
								dataInBytes.Write(buf);
							}
						}
                        queryCount += fPackets.Count + 2;
					}
					if(bStopWriteThread)return;
					SendReceiveHttp(requestInBytes.ToArray(), false, true);
                    queryCount--;
                    if (queryCount <= 0)
                    {
                        queryCount = 0;
                        if (fWAPTimerDuration == Constants.WAP_TIMER_INTERVAL_FAST) ChangeWapTimerInterval(Constants.WAP_TIMER_INTERVAL, Constants.WAP_TIMER_INTERVAL);
                    }
				}
				catch(Exception e)
				{
					if(Logger.IsErrorEnabled)
						Logger.Error("Error while thread RunHttp", e);
				}
			}
		}

		private void WapTimerFunc(Object state)
		{
			if(Brinora.Telvonex.Core.MoApp.INST.Setting.MoConnectionType == "WAP")
				fPendingPacketSignal.Set();
		}
		/// <summary>
		/// Called upon the interval of ping
		/// </summary>
		/// <param name="state">Useless</param>
		private void PingTimerFunc(Object state)
		{
			try
			{
				if(!fWriting)
				{
					SendPingPacket();
				}
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Error while timer", e);
			}
			finally
			{
				fLastPingTime = Environment.TickCount;
			}
		}
		#endregion //Workers
		/// <summary>
		/// Update the data traffic logic. If the data traffic changed, the method "TrafficChanged" will be called.
		/// </summary>
		/// <param name="increment">Increment of the data traffic</param>
		private void UpdateTraffic(int increment)
		{
			try
			{
				fDataTraffic += increment;
				if(TrafficChanged != null)
				{
					TrafficChanged(this);
				}
			}
			catch(Exception e)
			{
				if(Logger.IsErrorEnabled)
					Logger.Error("Updating Traffic", e);
			}
		}
		private NamedEvent fRS232ConnectedEvent;
		/// <summary>
		/// The GPRS connection manager. Use to connect the phone device to 
		/// the network.
		/// </summary>
		private ConnectionManager fGPRSConnMgr;
		private TcpClient fTCPClient;
		private NetworkStream fStream;
		Thread fReadThread, fWriteThread;
		bool bStopWriteThread, bStopReadThread;

		private int fMaxPacketDataLen;
		private Timer fPingTimer;
		private Queue fPackets;
		private AuthenticateResult fAuthenticationResult;
		private ArrayList fStatusListeners;
		private Hashtable fP2PProcessors;
		private CommunicatorStatus fStatus;
		private int fDataTraffic;
		private int fRS232ConnectedTime;
		private AutoResetEvent fPendingPacketSignal;
		private bool fSSL;
        private WAPDataManager fWAPDataManager;
		private bool fWriting;
		private bool fDisposed;
		private Timer fWAPTimer;
		private int fLastPingTime;
        private int fWAPTimerDuration;
        private bool bStopWAPImmediately;

	}
}
