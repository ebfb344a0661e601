/*
 * Base class for protocol handlers that send request packets and match incoming replies to them by
 * message ID. SendRequest builds a packet through CreatePacket and DoCreatePacket, sends it, and
 * records an optional reply parameter and cancellable dialog under the ID. Process later checks
 * the reply's protocol, normalises its ID, passes it to DoProcessPacket and then clears both
 * records. The two tables are shared by the sending and receiving paths, so check-then-act lookups
 * lock SyncRoot. Over a WAP connection, the communicator's timer is sped up after a request is
 * sent and reset when a reply arrives.
 */
using System;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Net {
	public abstract class AbstractPacketHandler : IPacketProcessor, IPacketFactory {
		/// <summary>
		/// Captures a handler, a packet and a message ID so that DoProcessPacket can be run later
		/// through a plain EventHandler delegate; the sender and event arguments are ignored.
		/// </summary>
		private class UIProcessorTask {
			internal readonly EventHandler ProcessEventHandler;
			private IPacket                fPacket;
			private AbstractPacketHandler  fHandler;
			private string                 fMsgID;

			public UIProcessorTask(AbstractPacketHandler handler, IPacket packet, string msgID) {
				fPacket = packet;
				fMsgID = msgID;
				fHandler = handler;
				ProcessEventHandler = new EventHandler(ProcessEventHandlerFunc);
			}

			private void ProcessEventHandlerFunc(object sender, EventArgs args) {
				fHandler.DoProcessPacket(fPacket, fMsgID);
			}

		} // class UIProcessorTask
		/// <summary>
		/// A shared non-null marker. Passing it as replyParam makes SendRequest record the message
		/// ID, which Process requires before it accepts a reply whose ID starts with '-'.
		/// </summary>
		protected static readonly 
		object DUMMY_REPLY_PARAM = new object();
		
		public abstract Protocal Protocal { get; }
		
		/// <summary>
		/// The first entry is the default route for every overload that takes no RouteInfo, so
		/// implementations must return at least one.
		/// </summary>
		public abstract RouteInfo[] GetPacketsRouteInfo();

		/// <summary>
		/// Static, so all handlers share one delivery-failed box; it is created on the first failed
		/// reply in Process.
		/// </summary>
		protected static SmartMsgBox 
		gDeliveryFailDlg;

		private object
		fSyncRoot = new object();

		public object
		SyncRoot {
			get { return fSyncRoot; }
		}

		/// <summary>
		/// Maps a message ID to the caller-supplied reply parameter, which subclasses read through
		/// GetReplyParam while handling the reply.
		/// </summary>
		private Hashtable 
		fReplyParamTable;

		/// <summary>
		/// Maps a message ID to the cancellable dialog shown while that request is pending.
		/// </summary>
		private Hashtable
		fMsgBoxTable;

		private SmartMsgBoxEventHandler 
		fCancelMsgBoxResultHandler;

		protected AbstractPacketHandler() {
			// The synchronized wrappers guard single calls; sequences of check-then-act calls
			// still lock SyncRoot.
			fReplyParamTable = Hashtable.Synchronized(new Hashtable(10));
			fMsgBoxTable = Hashtable.Synchronized(new Hashtable(10));
			fCancelMsgBoxResultHandler = new SmartMsgBoxEventHandler(OnCancelMsgBoxGotResult);
		}

		#region helper functions to be called by concrete sub class
		
		/// <summary>
		/// Returns null when nothing was recorded for the ID, which is also the result for a
		/// request that was removed or cancelled.
		/// </summary>
		protected object GetReplyParam(string messageID) {
			lock (SyncRoot) {
				if (fReplyParamTable.ContainsKey(messageID)) {
					return fReplyParamTable[messageID];
				} else {
					return null;
				}
			}
		}

		protected bool HasReplyParam(string messageID) {
			return fReplyParamTable.ContainsKey(messageID);
		}

		protected SmartMsgBox GetRequestMsgBox(string messageID) {
			lock (SyncRoot) {
				if (fMsgBoxTable.ContainsKey(messageID)) {
					return (SmartMsgBox) fMsgBoxTable[messageID];
				} else {
					return null;
				}
			}
		}

		protected bool HasRequestMsgBox(string messageID) {
			return fMsgBoxTable.ContainsKey(messageID);
		}

		protected void RemoveReqParamIfExist(string messageID) {
			// Hashtable rejects a null key, hence the guard.
			if (messageID != null) {
				lock (SyncRoot) {
					if (HasRequestMsgBox(messageID)) {
						fMsgBoxTable.Remove(messageID);
					}
					if (HasReplyParam(messageID)) {
						fReplyParamTable.Remove(messageID);
					}
				}
			}
		}

		/// <summary>
		/// Subscribed to every cancellable dialog in SendRequest. CustomObj holds the message ID
		/// set there, so cancelling drops that request's records and a later reply finds no
		/// parameter or dialog.
		/// </summary>
		private void OnCancelMsgBoxGotResult(SmartMsgBox msgBox) {
			if (msgBox.Result == SmartMsgBoxStyle.CANCEL) {
				RemoveReqParamIfExist((string) msgBox.CustomObj);
			}
		}

		/// <summary>
		/// Each overload without a RouteInfo uses GetPacketsRouteInfo()[0]. All of these overloads
		/// use DeviceType.Phone.
		/// </summary>
		protected void SendRequest(IDataPacket packet) {
			SendRequest(packet, null, null, null, GetPacketsRouteInfo()[0], DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, SmartMsgBox cancallableDlg) {
			SendRequest(packet, cancallableDlg, null, null, GetPacketsRouteInfo()[0], DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, SmartMsgBox cancallableDlg, object replyParam) {
			SendRequest(packet, cancallableDlg, replyParam, null, GetPacketsRouteInfo()[0], DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, SmartMsgBox cancallableDlg, object replyParam, string messageID) {
			SendRequest(packet, cancallableDlg, replyParam, messageID, GetPacketsRouteInfo()[0], DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, RouteInfo routeInfo) {
			SendRequest(packet, null, null, null, routeInfo, DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, RouteInfo routeInfo, SmartMsgBox cancallableDlg) {
			SendRequest(packet, cancallableDlg, null, null, routeInfo, DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, RouteInfo routeInfo, SmartMsgBox cancallableDlg, object replyParam) {
			SendRequest(packet, cancallableDlg, replyParam, null, routeInfo, DeviceType.Phone);
		}

		protected void SendRequest(IDataPacket packet, SmartMsgBox cancallableDlg, object replyParam, string messageID, RouteInfo routeInfo) {
			SendRequest(packet, cancallableDlg, replyParam, messageID, routeInfo, DeviceType.Phone);
		}
		
		/// <summary>
		/// Same as SendRequest, but stamps packets with DeviceType.Desktop.
		/// </summary>
		protected void SendDesktopRequest(IDataPacket packet) {
			SendDesktopRequest(packet, null, null, null, GetPacketsRouteInfo()[0]);
		}

		protected void SendDesktopRequest(IDataPacket packet, SmartMsgBox cancallableDlg) {
			SendDesktopRequest(packet, cancallableDlg, null, null, GetPacketsRouteInfo()[0]);
		}

		protected void SendDesktopRequest(IDataPacket packet, SmartMsgBox cancallableDlg, object replyParam) {
			SendDesktopRequest(packet, cancallableDlg, replyParam, null, GetPacketsRouteInfo()[0]);
		}

		protected void SendDesktopRequest(IDataPacket packet, SmartMsgBox cancallableDlg, object replyParam, string messageID, RouteInfo routeInfo) {
			SendRequest(packet, cancallableDlg, replyParam, messageID, routeInfo, DeviceType.Desktop);
		}

		protected void SendRequest(IDataPacket packet, SmartMsgBox cancallableDlg, object replyParam, string messageID, RouteInfo routeInfo, DeviceType deviceType) {
			// When offline, nothing happens: no send, no dialog and no record.
			if (MoApp.INST.Communicator.IsOnline) {
				// A fresh ID replaces a missing one or one still in use, so table keys stay unique
				// and the Add calls below do not hit duplicates.
				if (messageID == null || HasReplyParam(messageID) || HasRequestMsgBox(messageID)) {
					messageID = NetUtils.GenMessageID();
				}
				try {
					if (cancallableDlg != null) cancallableDlg.Show(); // before the lock: showing waits for the UI thread, which may be sending too
					MoApp.INST.Communicator.Send(CreatePacket(deviceType, routeInfo, messageID, packet.ToByte()));
                    // On WAP, polling switches to the fast interval while a reply is awaited;
                    // Process restores the normal interval.
                    if (MoApp.INST.Setting.MoConnectionType=="WAP") if (!AbstractStringResources.IsEmptyString(messageID))
                            MoApp.INST.Communicator.ChangeWapTimerInterval(0, Constants.WAP_TIMER_INTERVAL_FAST);
					// Records are added only after a successful send. A failure here is logged
					// separately, so an already-sent request is not reported as a send error.
					try {
						lock (SyncRoot) {
							if (replyParam != null) {
								fReplyParamTable.Add(messageID, replyParam);
							}
							if (cancallableDlg != null) {
								cancallableDlg.GotResult += fCancelMsgBoxResultHandler;
								// Lets OnCancelMsgBoxGotResult find the records to drop.
								cancallableDlg.CustomObj = messageID;
								fMsgBoxTable.Add(messageID, cancallableDlg);
							}
						}
					} catch (Exception e) {
						if (ChildLogger.IsErrorEnabled) ChildLogger.Error("Putting request parameter to table", e);
					}
				} catch (Exception e) {
					if (ChildLogger.IsErrorEnabled) ChildLogger.Error("sending error", e);
				}
			}
		}

		/// <summary>
		/// Sends without tracking: a new ID, no dialog or reply parameter, and no online check.
		/// </summary>
		protected void SendPacket(IDataPacket packet) {
			SendPacket(packet, GetPacketsRouteInfo()[0]);
		}

		protected void SendPacket(IDataPacket packet, RouteInfo routeInfo) {
			try {						
				MoApp.INST.Communicator.Send(CreatePacket(routeInfo, NetUtils.GenMessageID(), packet.ToByte()));
			} catch (Exception e) {
				if (ChildLogger.IsErrorEnabled) ChildLogger.Error("Error while SendPacket", e);
			}
		}

		protected void BufferPacket(IDataPacket packet) {
			BufferPacket(packet, GetPacketsRouteInfo()[0]);
		}

		/// <summary>
		/// Queues the packet in the offline buffer instead of sending it.
		/// </summary>
		protected void BufferPacket(IDataPacket packet, RouteInfo routeInfo) {
			try {						
				MoApp.INST.OfflinePacketBuffer.Add(CreatePacket(routeInfo, NetUtils.GenMessageID(), packet.ToByte()));
			} catch (Exception e) {
				if (ChildLogger.IsErrorEnabled) ChildLogger.Error("Error while SendPacket", e);
			}
		}
		#endregion

		protected abstract Brinora.Telvonex.Logging.ILog ChildLogger { get; }

		/// <summary>
		/// Throws on a protocol mismatch before any record is touched; exceptions raised later are
		/// logged and swallowed.
		/// </summary>
		public void Process(IPacket packet) {
			if (packet.Protocal != Protocal) {
				throw new IncompatibleProtocalException(Protocal, packet.Protocal);
			}
			string messageID;
			// IDs with a leading '-' are normalised, so '-42.' becomes '42'. They are ignored
			// unless a reply parameter was recorded, so such requests need a non-null replyParam
			// such as DUMMY_REPLY_PARAM.
			if (packet.MessageID.StartsWith("-")) {
				messageID = packet.MessageID.Substring(1);
				if (messageID.EndsWith(".")) {
					messageID = messageID.Substring(0, messageID.Length - 1);
				}
				if (! fReplyParamTable.ContainsKey(messageID)) {
					return;
				}
			} else {
				messageID = packet.MessageID;
			}

			try {
				if (packet.IsFailedPacket) {
					// A failed delivery only matters while the waiting dialog is visible; that
					// dialog is closed and the shared error box is shown.
					if (HasRequestMsgBox(messageID) &&
						GetRequestMsgBox(messageID).IsShown) {
						if (gDeliveryFailDlg == null) {
							gDeliveryFailDlg = SmartMsgBox.Error(StringResources.INST.Get("DELI_FAILED"));
						}
						gDeliveryFailDlg.Show();
						GetRequestMsgBox(messageID).Close();
					}
				} else {
                    if (MoApp.INST.Setting.MoConnectionType == "WAP") if (!AbstractStringResources.IsEmptyString(messageID))
                            MoApp.INST.Communicator.ChangeWapTimerInterval(Constants.WAP_TIMER_INTERVAL, Constants.WAP_TIMER_INTERVAL);		
					DoProcessPacket(packet, messageID);
				}
			} catch ( Exception e ) {
				if (ChildLogger.IsErrorEnabled) ChildLogger.Error("", e);
			} finally {
				// Runs after DoProcessPacket, so subclasses can still read the reply parameter and
				// dialog; afterwards the request's records are gone.
				RemoveReqParamIfExist(messageID);
			}
		}


		protected abstract void DoProcessPacket(IPacket packet, string messageID);

		protected abstract IPacket DoCreatePacket(DeviceType deviceType, RouteInfo info, string messageID, byte[] payload);

		/// <summary>
		/// Defaults to DeviceType.Phone.
		/// </summary>
		public IPacket CreatePacket(RouteInfo info, string messageID, byte[] payload) {
			return CreatePacket(DeviceType.Phone, info, messageID, payload);
		}

		public IPacket 
		CreatePacket(DeviceType deviceType, RouteInfo info, string messageID, byte[] payload) {
			// The route must belong to this handler's protocol.
			if (info.Protocal != Protocal) {
				throw new IncompatibleProtocalException(info.Protocal, Protocal);
			}

			return DoCreatePacket(deviceType, info, messageID, payload);
		}


	}
}
