/*
 * The body of a mail, stored in its own table under the mail's key. A pushed body may be cut:
 * FullLeng is the length of the whole text and Completed tells whether Content holds all of it.
 * Network record: [i32 fullLeng][i32 offset][u32 content].
 */
using System;
using System.IO;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailBody : IStorable
    {
        private int fFullLeng;
        private int fOffSet;
        private string fContent = "";
        private string fKey = "";

        /// <summary>
        /// Setting the content makes it the whole body.
        /// </summary>
        public string Content
        {
            get { return fContent; }
            set
            {
                fContent = (value == null) ? "" : value;
                fFullLeng = fContent.Length;
                fOffSet = 0;
            }
        }

        public int FullLeng
        {
            get { return fFullLeng; }
        }

        public int Offset
        {
            get { return fOffSet; }
            set { fOffSet = value; }
        }

        public bool Completed
        {
            get { return fContent.Length >= fFullLeng; }
        }

        internal string Key
        {
            get { return fKey; }
            set { fKey = (value == null) ? "" : value; }
        }

        public EmailBody()
        {
        }

        /// <summary>
        /// Takes the content of a body fetched for the same mail (the rest after a cut body).
        /// </summary>
        public void AppendContent(EmailBody body)
        {
            if (body.fFullLeng != fFullLeng)
                throw new EmailException("The given body can't be appended");
            fContent = body.fContent;
        }

        internal void ToNetWorkStream(Stream stream)
        {
            if (stream == null || !stream.CanWrite)
                throw new EmailException("The given stream is null or not writable");
            BinaryWriter writer = new BinaryWriter(stream);
            IOUtils.WriteInt32(writer, fFullLeng);
            IOUtils.WriteInt32(writer, fOffSet);
            IOUtils.WriteUTF8WithIntLeng(writer, fContent);
        }

        internal void FromNetWorkStream(Stream stream)
        {
            if (stream == null || !stream.CanRead)
                throw new EmailException("The given stream is null or not readable");
            BinaryReader reader = new BinaryReader(stream);
            fFullLeng = IOUtils.ReadInt32(reader);
            fOffSet = IOUtils.ReadInt32(reader);
            fContent = IOUtils.ReadUTF8WithIntLeng(reader);
        }

        #region IStorable

        public void FromStream(Stream stream)
        {
            fKey = IOUtils.ReadUTF8WithShortLeng(new BinaryReader(stream));
            FromNetWorkStream(stream);
        }

        public void ToStream(Stream stream)
        {
            IOUtils.WriteUTF8WithShortLeng(new BinaryWriter(stream), fKey);
            ToNetWorkStream(stream);
        }

        public int NumOfColumn
        {
            get { return Constants.EMAIL_BODY_COLUMNS.Length; }
        }

        public string TableName
        {
            get { return Constants.EMAIL_BODY_TABLE_NAME; }
        }

        public int[] KeyIdx
        {
            get { return Constants.EMAIL_BODY_KEYS; }
        }

        public string ColNameAt(int idx)
        {
            return Constants.EMAIL_BODY_COLUMNS[idx];
        }

        public object DataAt(int idx)
        {
            switch (idx)
            {
                case 0: return fKey;
                case 1: return fFullLeng;
                case 2: return fOffSet;
                case 3: return fContent;
                default: throw new EmailException("Index out of bound: " + idx);
            }
        }

        #endregion
    }
}
