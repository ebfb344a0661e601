/*
 * Identifies MoP2P routes by a service id and a data id, and builds MoP2P packets from such routes
 * for response handlers. P2PRouteInfo answers equality and hashing through the RouteInfo
 * overrides. AbstractP2PPacketHandler casts the route it is given back to P2PRouteInfo to fill a
 * P2PPacket.
 */
using System;

namespace Brinora.Telvonex.Net.MoP2P
{
	/// <summary>
	/// RouteInfo of MoP2P protocol 
	/// (search, subscribe and stream serviceType,dataID in MoP2P)
	/// </summary>
	public class P2PRouteInfo:RouteInfo
	{
		/// <summary>
		/// The serviceID is the ID of the service.
		/// </summary>
		public String ServiceID
		{
			get{return fServiceID;}
		}
		/// <summary>
		/// The dataID (also called file ID) is the ID to identify files or events in MoP2P, 
		/// in the <see cref="P2PDataAccessor"/>.
		/// </summary>
		public String DataID
		{
			get{return fDataID;}
		}
		private String fServiceID;
		private String fDataID;

		private int fHashCode = 0;
		/// <summary>
		/// Constructor of P2PRouteInfo
		/// </summary>
		/// <param name="serviceID"><see cref="ServiceID"/></param>
		/// <param name="dataID"><see cref="DataID"/></param>
		public P2PRouteInfo(String serviceID,String dataID)
		{
			fServiceID = serviceID;
			fDataID = dataID;

			// The hash is computed once here from both ids joined by an underscore, and it stays
			// valid because the ids are only assigned in this constructor. The id pairs
			// ("a_b","c") and ("a","b_c") share a hash, but IsSameRouteInfo still tells them
			// apart.
			fHashCode = (fServiceID + "_" +fDataID).GetHashCode();
		}

		/// <summary>
		/// return MoP2P
		/// </summary>
		public override Brinora.Telvonex.Net.Protocal Protocal
		{
			get{return Net.Protocal.MoP2P;}
		}

		/// <summary>
		/// See <see ctype="RouteInfo.IsSameRouteInfo"/>
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		protected override bool IsSameRouteInfo(RouteInfo info)
		{
			// The protocol is compared first so that the cast below runs only on MoP2P route info.
			if(info.Protocal != this.Protocal)
			{
				return false;
			}
			else
			{
				P2PRouteInfo p2pInfo = (P2PRouteInfo)info;
				return p2pInfo.ServiceID.Equals(this.fServiceID)
					&& p2pInfo.DataID.Equals(this.fDataID);
			}
		}

		/// <summary>
		/// See <see ctype="RouteInfo.GetRouteHashcode"/>
		/// </summary>
		/// <returns>the hash code derived from ServiceID and DataID</returns>
		protected override int GetRouteHashcode()
		{
			return fHashCode;
		}
	}

	/// <summary>
	/// Abstract class for MoP2P packet handler
	/// Implement MoP2P specified packet creation
	/// Developer should extends this class for response handler.
	/// </summary>
	public abstract class AbstractP2PPacketHandler:AbstractPacketHandler
	{
		/// <summary>
		/// Always return MoP2P.
		/// </summary>
		public override Protocal Protocal
		{
			get{ return Net.Protocal.MoP2P;}
		}

		/// <summary>
		/// Only for internal use.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="info"></param>
		/// <param name="messageID"></param>
		/// <param name="payload"></param>
		/// <returns></returns>
		protected override IPacket DoCreatePacket(
			DeviceType type,RouteInfo info, String messageID, byte[] payload)
		{
			// Any route info that is not a P2PRouteInfo makes this cast throw
			// InvalidCastException.
			P2PRouteInfo ri = (P2PRouteInfo)info;

			// P2PPacket takes the service id first and the data id third, with the device type
			// between them.
			return new P2PPacket( ri.ServiceID,
				type, ri.DataID, messageID, payload);
		}
	}
}
