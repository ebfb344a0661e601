/*
 * A file attached to a mail: its ID in the user's file store, its name and size.
 * Record: [u8 fileID][u16 fileName][i32 size].
 */
using System.IO;

using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailAttachment
    {
        private string fFileID;
        private string fFileName;
        private int fFileSize;

        public string FileID
        {
            get { return fFileID; }
            set { if (value == null) value = ""; fFileID = value; }
        }

        public string FileName
        {
            get { return fFileName; }
            set { if (value == null) value = ""; fFileName = value; }
        }

        public int FileSize
        {
            get { return fFileSize; }
            set { fFileSize = value; }
        }

        public EmailAttachment(string fileID, string fileName, int fileSize)
        {
            FileID = fileID;
            FileName = fileName;
            FileSize = fileSize;
        }

        public EmailAttachment(Stream stream)
        {
            if (stream == null || !stream.CanRead)
                throw new EmailException("The given stream is null or not readable");
            BinaryReader reader = new BinaryReader(stream);
            fFileID = IOUtils.ReadUTF8WithByteLeng(reader);
            fFileName = IOUtils.ReadUTF8WithShortLeng(reader);
            fFileSize = IOUtils.ReadInt32(reader);
        }

        internal void ToStream(Stream stream)
        {
            if (stream == null || !stream.CanWrite)
                throw new EmailException("The given stream is null or not writable");
            BinaryWriter writer = new BinaryWriter(stream);
            IOUtils.WriteUTF8WithByteLeng(writer, fFileID);
            IOUtils.WriteUTF8WithShortLeng(writer, fFileName);
            IOUtils.WriteInt32(writer, fFileSize);
        }
    }
}
