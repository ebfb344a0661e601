/*
 * Carries a raw byte payload and an alert flag for a P2P queue entry. Both values can be changed
 * after construction. MessageBytes is virtual so that subclasses can produce their bytes on
 * demand.
 */
namespace Brinora.Telvonex.Native
{
    public class P2PQueueMessage
    {
        private byte[] mBytes;
        private bool mIsAlert;

        /// <summary>
        /// Gives a message with null bytes and no alert.
        /// </summary>
        public P2PQueueMessage() : this(null, false)
        {
        }

        public P2PQueueMessage(byte[] bytes) : this(bytes, false)
        {
        }

        public P2PQueueMessage(byte[] bytes, bool isAlert)
        {
            mBytes = bytes;
            mIsAlert = isAlert;
        }

        public bool IsAlert
        {
            get
            {
                return mIsAlert;
            }

            set
            {
                mIsAlert = value;
            }
        }

        public virtual byte[] MessageBytes
        {
            get
            {
                return mBytes;
            }

            set
            {
                mBytes = value;
            }
        }
    }
}
