using System;
using System.Text;
using System.IO;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Rss2 {
    public class RssItemContent : IStorable {
        private long fParentFeedID;
        private int  fItemID;
        private string fContentPart;
        private int fOffset;//The current position of the partial content in the full content
        private int fFullLeng;//The length of the orginal full content length
        private bool fIsFullText;//Is content is full text

        public long ParentFeedID {
            get { return fParentFeedID; }
        }

        public int ItemID {
            get { return fItemID; }
        }

        public string Content {
            get { return fContentPart; }
            set {
                if (value == null) fContentPart = "";
                else fContentPart = value; 
            }
        }

        public int Offset {
            get { return fOffset; }
        }

        public int FullLeng {
            get { return fFullLeng; }
        }

        public object Key {
            get { return new StringBuilder().Append(ParentFeedID).Append("_").Append(fItemID).ToString(); }
        }

        public bool IsFullText {
            get { return fIsFullText; }
            set { fIsFullText = value; }
        }

        public RssItemContent(int parentFeedID, int itemID, int fullLeng, int offset, bool isFullText,  string content) {
            fParentFeedID = parentFeedID;
            fItemID = itemID;
            fFullLeng = fullLeng;
            fOffset = offset;
            Content = content;
            fIsFullText = isFullText;
        }

        public void AppendContent(RssItemContent content) {
        }


        public RssItemContent(): this(-1, -1, 0, 0, false, "") {            
        }

        #region IStorable Member

        public int NumOfColumn {
            // fFeedID, fItemID, fOffset, fFullLen, fIsFullText, fContent
            get { return Constants.ITEM_CONTENT_DATA_COLUMNS.Length; }
        }

        public String TableName {
            get { return "RSS_ITEM_CONTENT"; }
        }

        public int[] KeyIdx {
            get { return Constants.ITEM_CONTENT_KEYS; }
        }

        public String ColNameAt(int idx) {
            return Constants.ITEM_CONTENT_DATA_COLUMNS[idx];
        }

        public Object DataAt(int idx) {
            switch (idx) {
                case 0: return fParentFeedID;
                case 1: return fItemID;
                case 2: return fOffset;
                case 3: return fFullLeng;
                case 4: return fIsFullText;
                case 5: return fContentPart;
                default: return null;
            }
        }

        /// <summary>
        /// Serilize the object to the IO stream
        /// </summary>
        public void ToStream(System.IO.Stream stream) {
            MoBinaryWriter writer = new MoBinaryWriter(stream);
            writer.WriteInt64(fParentFeedID);
            writer.WriteInt32(fItemID);
            writer.WriteInt32(fOffset);
            writer.WriteInt32(fFullLeng);
            writer.WriteBool(fIsFullText);
            writer.WriteByte((byte)0);
            writer.WriteUTF8(fContentPart);
        }

        /// <summary>
        /// de-serilize self from the IO stream
        /// </summary>
        public void FromStream(Stream stream) {
            MoBinaryReader reader = new MoBinaryReader(stream);
            fParentFeedID = reader.ReadInt64();
            fItemID = reader.ReadInt32();
            fOffset = reader.ReadInt32();
            fFullLeng = reader.ReadInt32();
            fIsFullText = reader.ReadBool();
            if (reader.ReadByte() == 1) {
                Stream oldStream = stream;
                    reader = new MoBinaryReader(
                        new MemoryStream(GZipUtils.Decompress(stream))
                        );
                oldStream.Close();
                stream = reader.BaseStream;
            }
            fContentPart = reader.ReadUTF8WithLen((int)(stream.Length - stream.Position));
        }

        #endregion

        public void FromNetworkStream(System.IO.Stream stream) {
            MoBinaryReader reader = new MoBinaryReader(stream);
            fParentFeedID = reader.ReadInt64();
            fItemID = reader.ReadInt32();
            fOffset = reader.ReadInt32();
            fFullLeng = reader.ReadInt32();
            if (reader.ReadByte() == 1) {
                Stream oldStream = stream;
                reader = new MoBinaryReader(
                    new MemoryStream(GZipUtils.Decompress(stream))
                    );
                oldStream.Close();
                stream = reader.BaseStream;
            }
            fContentPart = reader.ReadUTF8WithLen((int)(stream.Length - stream.Position));
        }
    }
}
