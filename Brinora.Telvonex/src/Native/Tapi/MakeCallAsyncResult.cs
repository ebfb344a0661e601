/*
 * Tracks an asynchronous TAPI make-call request and keeps itself pinned by a GCHandle from
 * construction until Dispose frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Tapi
{
    internal class MakeCallAsyncResult : TapiAsyncResult, IDisposable
    {
        internal IntPtr m_hCall;
        private GCHandle m_handle;

        internal MakeCallAsyncResult(int ReplyID, AsyncCallback callback, Object State) : base(ReplyID, callback, State)
        {
            m_handle = GCHandle.Alloc(this, GCHandleType.Pinned);
        }

        internal IntPtr hCall
        {
            get { return m_hCall; }
        }

        public override bool IsCompleted
        {
            // Example: a ReplyID of 0 or -5 counts as complete at once, while a ReplyID of 7 is
            // complete only after m_hCall becomes non-zero.
            get { return m_hCall != IntPtr.Zero || !(ReplyID > 0); }
        }

        public void Dispose()
        {
            m_handle.Free();
        }
    }
}
