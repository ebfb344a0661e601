/*
 * The public surface of a communicator: status, login, packet routing and sending.
 */
using System;

namespace Brinora.Telvonex.Net
{
	public delegate void CommunicatorEventHandler(ICommunicator communicator);

	public interface ICommunicator : IDisposable
	{
		Protocal Protocal { get; }
		CommunicatorStatus Status { get; }
		bool IsOnline { get; }
		bool IsOffline { get; }
		bool IsLoginingToServer { get; }
		byte[] GenPasskey(string userName, string pwd);
		void RegisterStatusListener(ICommunicatorStatusListener listener);
		void RemoveStatusListener(ICommunicatorStatusListener listener);
		void RegisterProcessor(IPacketProcessor processor);
		bool Connect(string serverAddr, int port, bool ssl);
		AuthenticateResult Authenticate(byte[] passKey);
		void Disconnect();
		bool ConnectToNetwork();
		void DisconnectFromNetwork();
		void Send(IDataPacket packet);
		void StartWorkerThread();
		void ChangeWapTimerInterval(int dueTime, int period);
	}

	public interface ICommunicatorStatusListener
	{
		void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status);
	}

	public enum CommunicatorStatus
	{
		OFFLINE,
		NETWORK_NOT_AVAILABLE,
		CONNECTING,
		TO_AUTHENTICATE,
		ONLINE
	}

	public enum AuthenticateResult
	{
		NEED_AUTHENTICATE,
		TIMEOUT,
		SUCCEEDED,
		WRONG_USERNAME_PWD,
		BANNED,
		SERVER_BUSY,
		SERVER_MAINTENANCE
	}
}
