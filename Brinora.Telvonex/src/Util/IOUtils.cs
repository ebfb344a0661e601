using System.Drawing;
using System.IO;
using System.Net;

namespace Brinora.Telvonex.Util {
    
    public class IOUtils {

        private const int MAX_PACKET_SIZE = 10000000;
        
        public static Image ReadImage(string fileName) {
            if (fileName == null || fileName == "" || fileName.Length == 0) return null;
            var imageBitsArray = ReadImageData(fileName);
            if (imageBitsArray != null) {
                var stream = new MemoryStream(imageBitsArray);
                var img = new Bitmap(stream);
                return img;
            }

            return null;
        }

        public static byte[] ReadImageData(string fileName) {
            if (fileName == null || fileName == "" || fileName.Length == 0) return null;

            byte[] imageBitsArray = null;
            var fileInfo = new FileInfo(fileName);
            FileStream fileStream = null;
            try {
                imageBitsArray = new byte[fileInfo.Length];
                fileStream = fileInfo.OpenRead();
                fileStream.Read(imageBitsArray, 0, (int)fileInfo.Length);
            } catch (System.Exception) {
                imageBitsArray = null;
            } finally {
                if (fileStream != null) fileStream.Close();
                
            }

            return imageBitsArray;
        }

        public static byte[] ReadBytesWithIntLeng(BinaryReader reader) {
            var length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            if (length < 0 || !(length < MAX_PACKET_SIZE))
                return new byte[0];
            else
                return reader.ReadBytes(length);
        }

        public static string ReadUTF8WithByteLeng(BinaryReader reader) {
            return TextConverter.FromUTF8(reader.ReadBytes((int)reader.ReadByte()));
        }
        public static string ReadUTF8WithShortLeng(BinaryReader reader) {
            return TextConverter.FromUTF8(reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt16())));
        }
        public static string ReadUTF8WithIntLeng(BinaryReader reader) {
            return TextConverter.FromUTF8(ReadBytesWithIntLeng(reader));
        }

        public static byte ReadByte(BinaryReader reader) {
            return reader.ReadByte();
        }
        public static int ReadInt32(BinaryReader reader) {
            return IPAddress.NetworkToHostOrder(reader.ReadInt32());
        }



        public static void WriteUTF8WithIntLeng(BinaryWriter writer, string text) {
            var txtBytes = TextConverter.ToUTF8(text);
            writer.Write(IPAddress.HostToNetworkOrder(txtBytes.Length));
            writer.Write(txtBytes);
        }
        public static void WriteUTF8WithByteLeng(BinaryWriter writer, string text) {
            var txtBytes = TextConverter.ToUTF8(text);
            writer.Write((byte)txtBytes.Length);
            writer.Write(txtBytes);
        }
        public static void WriteUTF8WithShortLeng(BinaryWriter writer, string text) {
            var txtBytes = TextConverter.ToUTF8(text);
            writer.Write(IPAddress.HostToNetworkOrder((short)txtBytes.Length));
            writer.Write(txtBytes);
        }
        public static void WriteBytesWithIntLeng(BinaryWriter writer, byte[] bytes) {
            writer.Write(IPAddress.HostToNetworkOrder(bytes.Length));
            writer.Write(bytes);
        }
        public static void WriteUnicode(BinaryWriter writer, string text) {
            writer.Write(TextConverter.ToUnicode(text));
        }
        public static void WriteInt32(BinaryWriter writer, int number) {
            writer.Write(IPAddress.HostToNetworkOrder(number));
        }
        public static void WriteInt16(BinaryWriter writer, short number) {
            writer.Write(IPAddress.HostToNetworkOrder(number));
        }

        public static void WriteByte(BinaryWriter writer, byte b) {
            writer.Write(b);
        }
    }

}
