/*
 * Packets, their processors and factories, and the protocol and device they belong to.
 */
namespace Brinora.Telvonex.Net
{
	public enum Protocal
	{
		Unkown,
		MoNet,
		MoP2P
	}

	public enum DeviceType
	{
		MOBILE = 0,
		Phone = MOBILE,
		DESKTOP = 1,
		Desktop = DESKTOP
	}

	public interface IDataPacket
	{
		byte[] ToByte();
	}

	public interface IPacket : IDataPacket
	{
		Protocal Protocal { get; }
		string MessageID { get; }
		RouteInfo RouteInfo { get; }
		bool IsFailedPacket { get; }
		DeviceType DeviceType { get; }
		byte[] Payload { get; }
	}

	public interface IPacketProcessor
	{
		Protocal Protocal { get; }
		RouteInfo[] GetPacketsRouteInfo();
		void Process(IPacket packet);
	}

	public interface IPacketFactory
	{
		IPacket CreatePacket(RouteInfo info, string messageID, byte[] payload);
		IPacket CreatePacket(DeviceType deviceType, RouteInfo info, string messageID, byte[] payload);
	}
}
