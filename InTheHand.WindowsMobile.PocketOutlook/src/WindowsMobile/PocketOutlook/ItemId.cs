using System;
using System.Text;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Identifies a Pocket Outlook item (by its object id) or a message (by its MAPI entry id).
    /// Two ids are equal when they name the same item.
    /// </summary>
    public class ItemId
    {
        internal enum IDType
        {
            PoomID,
            MapiID,
        }

        internal int poomId;
        internal byte[] mapiId;
        internal IDType idType;

        /// <summary>
        /// Creates the id of the Pocket Outlook item with the object id oid.
        /// </summary>
        public ItemId(int oid)
        {
            poomId = oid;
            idType = IDType.PoomID;
        }

        internal ItemId(byte[] entryId)
        {
            mapiId = entryId;
            idType = IDType.MapiID;
        }

        /// <summary>
        /// Determines whether obj is an ItemId naming the same item.
        /// </summary>
        public override bool Equals(object obj)
        {
            ItemId other = obj as ItemId;
            if (other == null || other.idType != idType)
            {
                return false;
            }
            if (idType == IDType.PoomID)
            {
                return other.poomId == poomId;
            }
            if (other.mapiId.Length != mapiId.Length)
            {
                return false;
            }
            for (int i = 0; i < mapiId.Length; i++)
            {
                if (other.mapiId[i] != mapiId[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a hash code that equal ids share.
        /// </summary>
        public override int GetHashCode()
        {
            if (idType == IDType.PoomID)
            {
                return poomId;
            }
            int hash = 0;
            foreach (byte b in mapiId)
            {
                hash = hash * 31 + b;
            }
            return hash;
        }

        /// <summary>
        /// Returns the object id, or the entry id as hexadecimal digits.
        /// </summary>
        public override string ToString()
        {
            if (idType == IDType.PoomID)
            {
                return poomId.ToString();
            }
            StringBuilder sb = new StringBuilder(mapiId.Length * 2);
            foreach (byte b in mapiId)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
