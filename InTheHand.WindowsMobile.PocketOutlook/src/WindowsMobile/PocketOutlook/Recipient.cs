/*
 * Represents one mail recipient, either backed by a POOM IRecipient or built from a name and
 * address string. The poom flag set by the internal constructor routes Name and Address to the COM
 * object; otherwise the cleaned name and address fields are used. CleanAddress splits a display
 * form with a quoted name and an angle-bracketed address into its parts. ToHGlobal writes the
 * recipient as a block of MAPI property values into memory allocated against a parent buffer.
 */
using System;
using InTheHand;
using InTheHand.PimStore;
using InTheHand.MAPI;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Summary description for Recipient.
    /// </summary>
    public class Recipient
    {
        private IRecipient pimRecipient;
        private string address, name;
        /// <summary>
        /// True only for recipients created from an IRecipient; the name and address fields stay
        /// unset in that case.
        /// </summary>
        private bool poom = false;

        internal Recipient(IRecipient p)
        {
            pimRecipient = p;
            poom = true;
        }

        public Recipient(string address)
            : this(null,address)
        {
        }

        /// <summary>
        /// A null name becomes an empty string, so CleanAddress can then take a name from a quoted
        /// address; a null address leaves the address field null.
        /// </summary>
        public Recipient(string name, string address)
        {

            if (name == null)
            {
                this.name = "";
            }
            else
            {
                this.name = RemoveInvalidChars(name);
            }

            if (address != null)
                CleanAddress(address);
        }

        /// <summary>
        /// Semicolons are removed first, then empty or whitespace-only input throws. With quotes,
        /// the text between the first and last quote becomes the name unless one was given, and the
        /// rest becomes the address. That address is the text between the first &lt; and the last
        /// &gt; if both exist, otherwise the trimmed rest. For example, "Jo" &lt;x&gt; gives name
        /// Jo and address x. Without quotes the text is stored unchanged, brackets included.
        /// </summary>
        internal void CleanAddress(string addr)
        {
            addr = RemoveInvalidChars(addr);

            if (addr == null || addr.Trim().Length == 0)
            {
                throw new ArgumentException("Invalid address.");
            }

            int first = addr.IndexOf("\"");
            int last = addr.LastIndexOf("\"");

            if (first != -1 && last != -1)
            {
                if (name == null || name.Length == 0)
                {
                    this.name = addr.Substring(first + 1, last - (first + 1));
                }

                addr = addr.Substring(last + 1, addr.Length - (last + 1));

                int start = addr.IndexOf("<", 0, addr.Length);
                int end = addr.LastIndexOf(">");

                if (start != -1 && end != -1)
                {
                    this.address = addr.Substring(start + 1, end - start - 1);
                }
                else
                {
                    this.address = addr.Trim();
                }
            }
            else
            {
                this.address = addr;
            }
        }

        /// <summary>
        /// Drops every semicolon, so a;b becomes ab.
        /// </summary>
        internal static string RemoveInvalidChars(string s)
        {
            return s.Replace(";", "");
        }

        public string Name
        {
            get
            {
                if (poom)
                {
                    string strName;
                    pimRecipient.get_Name(out strName);
                    return strName;
                }
                return name;
            }
        }

        public string Address
        {
            get
            {
                if (poom)
                {
                    string strAddress;
                    pimRecipient.get_Address(out strAddress);
                    return strAddress;
                }
                return address;
            }
        }

        /// <summary>
        /// POOM recipients always get the quoted form; otherwise an empty name, or a name equal to
        /// the address, gives the bare address.
        /// </summary>
        public override string ToString()
        {
            if (poom)
            {
                return "\"" + Name + "\" <" + Address + ">";
            }

            if (!String2.IsNullOrEmpty(name))
            {
                if (name == address)
                {
                    return address;
                }

                return "\"" + name + "\" <" + address + ">";
            }
            return address;
        }
        /// <summary>
        /// This is an internal function that allocates necessary space for a Recipient that needs to be 
        /// serialized for a Native call. Note that this code only writes the entry in to the buffer you specify
        /// but it does not increment that base address. That is up to the calling function to do it.
        /// </summary>
        /// <param name="parentBuffer">This is the "root" Allocated memory triangle for this memory set</param>
        /// <returns>Pointer to allocated memory for this recipient</returns>
        internal IntPtr ToHGlobal(IntPtr parentBuffer, RecipientCollectionType type, out int count, string addresstype)
        {
            // Entries are 16 bytes each, placed at count * 16 from the block start, so the 64-byte
            // block holds up to four. count ends at 4 with a display name and 3 without, and tells
            // the caller how many entries were written.
            count = 0;
            IntPtr RecipientMemory = NativeMethods.AllocMoreMapi(64, parentBuffer);
            if (!String2.IsNullOrEmpty(name))
            {
                PropertyValue PR_DISPLAY_NAME = new PropertyValue(0x3001001F, name);
                PR_DISPLAY_NAME.ToHGlobal((IntPtr)(RecipientMemory.ToInt32() + (count * 16)));
                count++;
            }
            PropertyValue PR_RECIPIENT_TYPE = new PropertyValue(0x0C150003, (int)type);
            PropertyValue PR_ADDRTYPE = new PropertyValue(0x3002001F, addresstype);
            PropertyValue PR_EMAIL_ADDRESS = new PropertyValue(0x3003001F, address);

            PR_RECIPIENT_TYPE.ToHGlobal((IntPtr)(RecipientMemory.ToInt32() + (count * 16)));
            count++;
            PR_ADDRTYPE.ToHGlobal((IntPtr)(RecipientMemory.ToInt32() + (count * 16)));
            count++;
            PR_EMAIL_ADDRESS.ToHGlobal((IntPtr)(RecipientMemory.ToInt32() + (count * 16)));
            count++;

            return RecipientMemory;
        }
    }
}
