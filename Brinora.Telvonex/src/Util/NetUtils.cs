using System;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Util {

    public class NetUtils {

        private static int MsgCnt;

        public static string GenMessageID() {
            var strBuf = new StringBuilder();
            strBuf.Append(Environment.TickCount);
            strBuf.Append(MsgCnt++);
            if (MsgCnt == 9) MsgCnt = 0;
            return strBuf.ToString();
        }

        public static bool ContentEqual(byte[] arr1, int start1, byte[] arr2, int start2, int length) {
            if (arr1.Length - start1 < length || arr2.Length - start2 < length) return false;
            
            var bEqual = true;
            
            for (var i = 0; i < length && bEqual; i++) {
                bEqual = arr1[i + start1] == arr2[i + start2];
            }
            
            return bEqual;
        }


        public static MemoryStream GetUnzipped(MemoryStream stream) {
            if (stream.ReadByte() == 1) {
                using (var zippedStream = stream) {
                    stream = new MemoryStream(GZipUtils.Decompress(zippedStream));
                }
            }
            return stream;
        }
    }
}
