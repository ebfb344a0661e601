/*
 * Builds and parses a small message made of one action byte followed by data that depends on the
 * action. Outgoing packets collect their values in Content, and ToByte writes them. FromByte
 * builds a packet from received bytes and fills Content with the decoded values. The read and
 * write layouts differ per action, and any failure in either direction is wrapped in a
 * MoTalkException.
 */
using Brinora.Telvonex.Net;
using System;
using System.Collections;
using System.IO;

using Brinora.Telvonex.IO;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.MoTalk
{
	public class MoTalkPacket : IDataPacket
	{
        private Action fAction;
	    private ArrayList fContent;

        public Action Action
        {
          get {return fAction; }
        }

        public IList Content
        {
            get { return fContent; }
        }

        /// <summary>
        /// The constructors chain down to the private one, which creates the list, so Content is
        /// never null. The params values are appended in order.
        /// </summary>
        public MoTalkPacket (Action action, params object[] data)
            :this(action)
        {
            foreach (object obj in data)
            {
                fContent.Add(obj);
            }
        }

        public MoTalkPacket(Action action):this()
        {
            fAction = action;
        }

        private MoTalkPacket ()
        {
            fContent = new ArrayList ();
        }

        public byte [] ToByte ()
        {
            MemoryStream outS = new MemoryStream ();
            try
            {
                BinaryWriter stream = new BinaryWriter(outS);
                stream.Write((byte)fAction);

                switch (fAction)
                {
                    case Action.MAKE_CALL:
                    case Action.ESTIMATE_CALL_TIME:
                        // Both actions send two strings taken from Content positions 0 and 1. With
                        // fewer than two items, only the action byte is written. Each item must be
                        // a string, or the cast fails and the error comes back as a
                        // MoTalkException.
                        if (fContent.Count >= 2)
                        {
                            IOUtils.WriteUTF8WithByteLeng(stream, (string)fContent[0]);
                            IOUtils.WriteUTF8WithByteLeng(stream, (string)fContent[1]);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                throw new MoTalkException("Encode failed", e);
            }
            finally
            {
                if (outS != null) outS.Close ();
            }
            // MemoryStream.ToArray still returns the written bytes after Close, so closing in
            // finally does not lose the encoded data.
            return outS.ToArray ();
        }

        public static MoTalkPacket FromByte (byte [] data)
        {
            MoTalkPacket ret = new MoTalkPacket ();
            MemoryStream inS = new MemoryStream (data);
            try
            {
                BinaryReader stream = new BinaryReader(inS);
                // The action byte is read straight from the MemoryStream. On an empty array
                // ReadByte returns -1, which the cast turns into 255.
                ret.fAction = (Action)(byte)inS.ReadByte();
                switch (ret.fAction)
                {
                    case Action.MAKE_CALL:
                        // MAKE_CALL is read as a byte, a 32-bit integer and a string, which
                        // differs from the two strings ToByte writes for the same action.
                        // ESTIMATE_CALL_TIME is read as a single integer. Data that ends early
                        // surfaces as a MoTalkException.
                        ret.fContent.Add(IOUtils.ReadByte(stream));
                        ret.fContent.Add(IOUtils.ReadInt32(stream));
                        ret.fContent.Add(IOUtils.ReadUTF8WithByteLeng(stream));
                        break;
                    case Action.ESTIMATE_CALL_TIME:
                        ret.fContent.Add(IOUtils.ReadInt32(stream));
                        break;
                    case Action.ON_CALL_ENDED:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                throw new MoTalkException("Decode failed", e);
            }
            finally
            {
                if (inS != null) inS.Close ();
            }
            return ret;
        }
	}
}
