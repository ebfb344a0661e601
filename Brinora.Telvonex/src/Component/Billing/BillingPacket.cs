/*
 * Encodes billing packets to bytes and decodes them from bytes, each starting with one action byte
 * followed by fields chosen by that action. Callers build a packet from an Action and a params
 * list of values whose types must match the casts in ToByte; FromByte fills the list itself
 * through the private constructor. Any exception inside either try block is wrapped in a
 * BillingException. The fields FromByte reads for an action differ from those ToByte writes, for
 * example GET_PRICE writes an Int32 but reads a string.
 */
using System;
using System.Collections;
using System.IO;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Billing
{ 
    public class BillingPacket : IDataPacket
    { 
        private Action fAction;
        private ArrayList fContent;

        public Action Action
        { 
            get { return fAction;}
        }
        
        /// <summary>
        /// Returns the live list, so values added after construction are still seen by ToByte.
        /// </summary>
        public IList Content
        { 
            get { return fContent;}
        }

        /// <summary>
        /// Creates a data packet with Action and Data
        /// </summary>
        /// <param name="action">Action of the packet</param>
        /// <param name="data">Object[] Data of the packet</param>
        public BillingPacket(Action action, params Object[] data) : this(action)
        {
            // Values are appended in argument order, and ToByte reads them by position, so their
            // order matters. A null array throws here.
            foreach(Object obj in data)
                fContent.Add(obj);
        }
        
        /// <summary>
        /// Create a packet with Action only
        /// </summary>
        /// <param name="action">Action of the packet</param>
        public BillingPacket(Action action) : this()
        {
            fAction = action;
        }
        
        /// <summary>
        /// Both public constructors chain to this one and FromByte calls it too, so fContent is
        /// never null.
        /// </summary>
        private BillingPacket() 
        {
            fContent = new ArrayList();
        }

        /// Serialize the data packet to byte array.
        /// <exception cref="BillingException"></exception>
        /// <returns>Serialized byte array of the object.</returns>
        public byte[] ToByte()
        { 
            MemoryStream buffer = new MemoryStream();
            try
            { 
                BinaryWriter bw = new BinaryWriter(buffer);
                // The action is written as a single byte, so only values from 0 to 255 survive
                // encoding.
                bw.Write((byte)fAction);
                switch (fAction)
                { 
                    case Action.GET_PRICE:                     
                        // Only the first value is used; with no values, the packet is just the
                        // action byte. A value that is not a boxed Int32 makes the cast throw,
                        // which is rethrown as a BillingException.
                        if (fContent.Count > 0)
                            IOUtils.WriteInt32(bw, (Int32)fContent[0]);
                        break;
                    case Action.GET_UPGRADE_VERIFICATION_CODE:                    
                        if (fContent.Count > 0)
                            IOUtils.WriteUTF8WithByteLeng(bw, (String)fContent[0]);
                        break;
                    case Action.VERIFY_AND_UPGRADE:                    
                        if (fContent.Count > 0)
                            IOUtils.WriteUTF8WithByteLeng(bw, (String)fContent[0]);
                        break;
                    case Action.SEND_SMS:                    
                        // Needs at least three values: two strings and a boxed byte; with fewer,
                        // only the action byte is written. Example: ("a", "b", (byte)1) writes the
                        // action byte, both strings through WriteUTF8WithByteLeng, then the byte
                        // 1. Passing the int 1 instead fails the unboxing cast to byte.
                        if (fContent.Count >= 3)
                        { 
                            IOUtils.WriteUTF8WithByteLeng(bw, (String)fContent[0]);
                            IOUtils.WriteUTF8WithByteLeng(bw, (String)fContent[1]);
                            IOUtils.WriteByte(bw, (byte)fContent[2]);
                        }
                        break;
                    // Carries no fields, so the encoded packet is the action byte alone.
                    case Action.GET_MODOLLARS:
                        break;
                }
            }
            catch (Exception ex)
            { 
                throw new BillingException("Encode failed", ex);
            }
            finally
            { 
                // MemoryStream.ToArray still works after Close, so the bytes can be returned once
                // the finally block has run.
                if (buffer != null) buffer.Close();
            }
            return buffer.ToArray();
        }

        /// De-serialize the data packet from byte array.
        /// <exception cref="BillingException"></exception>
        public static BillingPacket FromByte(byte[] data)
        { 
            BillingPacket packet = new BillingPacket();
            // A null array throws here, before the try, so that error is not wrapped in a
            // BillingException.
            MemoryStream buffer = new MemoryStream(data);
            try
            { 
                BinaryReader reader = new BinaryReader(buffer);
                // Reads the action straight from the stream. On an empty array ReadByte returns
                // -1, which casts to byte 255.
                packet.fAction = (Action)(byte)buffer.ReadByte();
                // An action value with no matching case yields a packet with empty content rather
                // than an error.
                switch (packet.fAction)
                { 
                    case Action.GET_PRICE:                    
                        packet.fContent.Add(IOUtils.ReadUTF8WithByteLeng(reader));
                        break;
                    case Action.GET_UPGRADE_VERIFICATION_CODE:                    
                        packet.fContent.Add(IOUtils.ReadByte(reader));
                        break;
                    case Action.VERIFY_AND_UPGRADE:                    
                        packet.fContent.Add(IOUtils.ReadByte(reader));
                        break;
                    case Action.SEND_SMS:
                        packet.fContent.Add(IOUtils.ReadUTF8WithByteLeng(reader));
                        packet.fContent.Add(IOUtils.ReadUTF8WithByteLeng(reader));
                        break;
                    case Action.GET_MODOLLARS:                    
                        packet.fContent.Add(IOUtils.ReadInt32(reader));
                        break;
                }
            }
            catch (Exception ex)
            { 
                throw new BillingException("Decode failed", ex);
            }
            finally
            { 
                if (buffer != null) buffer.Close();
            }
            return packet;
        }
    }
}
