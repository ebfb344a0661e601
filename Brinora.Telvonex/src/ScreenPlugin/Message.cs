/*
 * A queue message whose bytes are built from a header byte and optional Unicode content. The bytes
 * are rebuilt on each read of MessageBytes instead of being stored.
 */
using Brinora.Telvonex.Native;
using System.IO;

namespace Brinora.Telvonex.ScreenPlugin
{
    public class Message : P2PQueueMessage
    {
        string fContent;
        MesssageHeader fHeader;

        public string Content
        {
            get
            {
                return fContent;
            }
        }

        public MesssageHeader Header
        {
            get
            {
                return fHeader;
            }
        }

        public Message(MesssageHeader header) : this(header, null)
        {
        }

        public Message(MesssageHeader header, string content)
        {
            fHeader = header;
            fContent = content;
        }

        /// <summary>
        /// Only the getter is overridden, so reads ignore any bytes passed in through the base
        /// setter.
        /// </summary>
        public override byte[] MessageBytes
        {
            get
            {
                return ToBytes();
            }
        }

        private byte[] ToBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                // The header is cast to one byte. Content is written only when it is non-null.
                Util.IOUtils.WriteByte(writer, (byte)fHeader);
                if (fContent != null) Util.IOUtils.WriteUnicode(writer, fContent);

                // The array is copied out before Close, which also closes the MemoryStream.
                byte[] bytes = ms.ToArray();

                writer.Close();

                return bytes;
            }
        }
    }
}
