/*
 * The pending result of an asynchronous telephony request, known by the reply id the request
 * returned; subclasses tell when it is complete.
 */
using System;
using System.Threading;

namespace Brinora.Telvonex.Native.Tapi
{
	internal abstract class TapiAsyncResult : IAsyncResult
	{
		private int fReplyID;
		private AsyncCallback fCallback;
		private object fState;
		private ManualResetEvent fWaitHandle = new ManualResetEvent(false);

		protected TapiAsyncResult(int replyID, AsyncCallback callback, object state)
		{
			fReplyID = replyID;
			fCallback = callback;
			fState = state;
		}

		internal int ReplyID
		{
			get { return fReplyID; }
		}

		public abstract bool IsCompleted { get; }

		public object AsyncState
		{
			get { return fState; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return fWaitHandle; }
		}

		public bool CompletedSynchronously
		{
			get { return fReplyID <= 0; }
		}
	}
}
