/*
 * Creates new random GUIDs. On platform versions below 4 it builds one from cryptographic random
 * bytes; otherwise it calls the OLE CoCreateGuid function.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace InTheHand
{
    /// <summary>
    /// Helper methods for working with 128 bit GUID's.
    /// </summary>
    /// <exclude />
    public sealed class Guid2
    {
        private Guid2() { }

        public static Guid NewGuid()
        {
            // Older platform versions build a random GUID from a block of random data

            if (Environment.OSVersion.Version.Major < 4)
            {
                // for backward compatibility
                byte[] bytes = new byte[16];
                RandomNumberGenerator r = new RNGCryptoServiceProvider();
                r.GetBytes(bytes);
                // set the variant and version bits
                bytes[8] = (byte)(bytes[8] & 0x3F);
                // Byte 8 keeps its low six bits and gets the top bits 10, the RFC 4122 variant.
                bytes[8] = (byte)(bytes[8] | 0x80);
                bytes[7] = (byte)(bytes[7] & 0x0F);
                // Guid(byte[]) reads bytes 6 and 7 as a little-endian short, so byte 7 is the high
                // byte of the third group, and its top nibble 4 marks a version 4 random GUID.
                bytes[7] = (byte)(bytes[7] | 0x40);

                return new Guid(bytes);
            }
            else
            {
                Guid res = Guid.Empty;          // initialise just to keep compiler happy!
                int hr = 0;
                hr = NativeMethods.CoCreateGuid(ref res);
                // CoCreateGuid returns an HRESULT, which is zero on success; any other value
                // throws.
                if (hr != 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Error creating new Guid");
                }
                return res;
            }
        }
    }
}
