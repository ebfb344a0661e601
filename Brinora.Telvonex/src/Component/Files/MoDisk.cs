/*
 * A MoSpace disk on the server: the user's own file store, or another user's shared folder.
 * Record: [u8 name][u8 root folder ID][u8 owner ID][u8 owner name].
 */
using System.IO;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Files
{
    public class MoDisk : RemoteDisk
    {
        private MoFile fRoot;
        private string fOwnerID, fOwnerName;

        public MoDisk(string name, string rootFileID, string ownerID, string ownerName)
            : base(name)
        {
            fOwnerID = (ownerID == null) ? "" : ownerID;
            fOwnerName = (ownerName == null) ? "" : ownerName;
            fRoot = new MoFile(name, true, false, false, 0, 0, rootFileID, "", this);
        }

        public override AbstractFile Root { get { return fRoot; } }

        public override bool IsMospace { get { return true; } }

        public string OwnerID { get { return fOwnerID; } }

        public string OwnerName { get { return fOwnerName; } }

        protected override string Id { get { return fRoot.FileID; } }

        public override string AdditionalInfoText
        {
            get { return fOwnerID.Equals(MoApp.INST.CurUserID) ? "" : fOwnerName; }
        }

        public static MoDisk FromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            string name = IOUtils.ReadUTF8WithByteLeng(reader);
            string rootID = IOUtils.ReadUTF8WithByteLeng(reader);
            string ownerID = IOUtils.ReadUTF8WithByteLeng(reader);
            return new MoDisk(name, rootID, ownerID, IOUtils.ReadUTF8WithByteLeng(reader));
        }
    }
}
