/*
 * Holds one attachment's file ID, name and size and serializes them to and from a binary stream.
 * The stream constructor relies on FromStream, so ToStream and FromStream must keep the same field
 * order and string calls.
 */
using System.IO;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Organizer {
    public class EmailAttachment {

        private string fFileID;
        private string fFileName;
        private int fFileSize;

        public string FileID {
            get { return fFileID; }
            // A null value is stored as the empty string, here and in FileName.
            set { if (value == null) value = ""; fFileID = value; }
        }

        public string FileName {
            get { return fFileName; }
            set { if (value == null) value = ""; fFileName = value; }
        }

        public int FileSize {
            get { return fFileSize; }
            set { fFileSize = value; }
        }

        public EmailAttachment(string fileId, string fileName, int fileSize) {
            FileID = fileId;
            FileName = fileName;
            FileSize = fileSize;
        }

        public EmailAttachment(Stream stream) {
            FromStream(stream);
        }
    
        internal void ToStream(Stream stream) {
            // Rejects a null or non-writable stream. It then writes the ID with
            // WriteUTF8WithByteLeng, the name with WriteUTF8WithShortLeng and the size as Int32.
            if (stream == null || !stream.CanWrite)
                throw new OrganizerException("The given stream is null or not writable");

            BinaryWriter writer = new BinaryWriter(stream);
            IOUtils.WriteUTF8WithByteLeng(writer, fFileID);
            IOUtils.WriteUTF8WithShortLeng(writer, fFileName);
            IOUtils.WriteInt32(writer, fFileSize);
        }

        private void FromStream(Stream stream) {
            if (stream == null || !stream.CanRead)
                throw new OrganizerException("The given stream is null or not readable");

            BinaryReader reader = new BinaryReader(stream);
            // The fields are assigned directly, so the properties' null-to-empty rule does not
            // apply to values read here.
            fFileID = IOUtils.ReadUTF8WithByteLeng(reader);
            fFileName = IOUtils.ReadUTF8WithShortLeng(reader);
            fFileSize = IOUtils.ReadInt32(reader);
        }
    }
}
