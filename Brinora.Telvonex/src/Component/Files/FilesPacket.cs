/*
 * A command of the file service and its reply. A request is the command text followed by its
 * arguments in order: a string as UTF-8 with a byte length, an int as Int32, a byte array with an
 * Int32 length and a remote file as its UID. A reply starts with the command text; what follows
 * depends on the command: a FileCommandStatus byte (append), the status and the new file's ID
 * (touch), the status and the data (get -c, getPartial), file records (ls) or disk records
 * (ls -root) up to the end of the payload.
 */
using System;
using System.Collections;
using System.IO;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Files
{
    public class FilesPacket : IDataPacket
    {
        private string fCommand;
        private ArrayList fContent = new ArrayList();

        public string Command
        {
            get { return fCommand; }
        }

        public IList Content
        {
            get { return fContent; }
        }

        public FilesPacket(string command, params object[] args)
        {
            fCommand = command;
            fContent.AddRange(args);
        }

        public byte[] ToByte()
        {
            MemoryStream buffer = new MemoryStream();
            try
            {
                BinaryWriter bw = new BinaryWriter(buffer);
                IOUtils.WriteUTF8WithByteLeng(bw, fCommand);
                foreach (object arg in fContent)
                {
                    if (arg is string)
                        IOUtils.WriteUTF8WithByteLeng(bw, (string)arg);
                    else if (arg is int)
                        IOUtils.WriteInt32(bw, (int)arg);
                    else if (arg is byte[])
                        IOUtils.WriteBytesWithIntLeng(bw, (byte[])arg);
                    else if (arg is RemoteFile)
                        IOUtils.WriteUTF8WithByteLeng(bw, ((RemoteFile)arg).UID);
                    else
                        throw new FilesException("Unsupported argument " + arg);
                }
                bw.Flush();
                return buffer.ToArray();
            }
            catch (Exception e)
            {
                throw new FilesException("Error while writing " + fCommand, e);
            }
        }

        public static FilesPacket FromByte(byte[] payload, DeviceType type)
        {
            try
            {
                MemoryStream stream = new MemoryStream(payload);
                BinaryReader reader = new BinaryReader(stream);
                FilesPacket packet = new FilesPacket(IOUtils.ReadUTF8WithByteLeng(reader));
                IList content = packet.fContent;
                switch (packet.fCommand)
                {
                    case "append":
                        content.Add((FileCommandStatus)reader.ReadByte());
                        break;
                    case "touch -createParentAtRoot":
                        content.Add((FileCommandStatus)reader.ReadByte());
                        content.Add(IOUtils.ReadUTF8WithByteLeng(reader));
                        break;
                    case "get -c":
                    case "getPartial":
                        content.Add((FileCommandStatus)reader.ReadByte());
                        content.Add(IOUtils.ReadBytesWithIntLeng(reader));
                        break;
                    case "ls":
                        while (stream.Position < stream.Length)
                        {
                            if (type == DeviceType.DESKTOP)
                                content.Add(DesktopFile.FromStream(stream));
                            else
                                content.Add(MoFile.FromStream(stream));
                        }
                        break;
                    case "ls -root":
                        while (stream.Position < stream.Length)
                            content.Add(RemoteDiskFactory.CreateRemoteDiskFromStream(stream, type));
                        break;
                }
                return packet;
            }
            catch (Exception e)
            {
                throw new FilesException("Error while reading a file packet", e);
            }
        }
    }
}
