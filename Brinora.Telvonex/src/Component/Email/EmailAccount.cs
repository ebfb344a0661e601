/*
 * A mail account the server checks for the user. Network record:
 * [u8 address][byte n]{[byte AccountFieldType][value]}, ServerType and Status as a byte, the other
 * fields as u8 strings; fields not in the record keep their values. Two accounts are the same when
 * their addresses are.
 */
using System;
using System.Drawing;
using System.IO;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
    public class EmailAccount : ISmartListEntry, IStorable
    {
        private static readonly AccountFieldType[] ALL_FIELDS = (AccountFieldType[])Enum.GetValues(typeof(AccountFieldType));

        private string fEmailAddr = "", fUserName = "", fPassword = "", fServerAddr = "";
        private ServerType fServerType = ServerType.POP3;
        private AccountStatus fStatus = AccountStatus.WAITING_FOR_VERIFICATION;

        public EmailAccount()
        {
        }

        public EmailAccount(Stream stream)
        {
            FromStream(stream);
        }

        /// <summary>
        /// The simple form: the server finds the mail server from the address.
        /// </summary>
        public EmailAccount(string emailAddr, string password)
        {
            EmailAddr = emailAddr;
            Password = password;
        }

        public EmailAccount(string emailAddr, string userName, string password, string serverAddr, ServerType type)
            : this(emailAddr, password)
        {
            UserName = userName;
            ServerAddr = serverAddr;
            fServerType = type;
        }

        public string EmailAddr
        {
            get { return fEmailAddr; }
            set { fEmailAddr = (value == null) ? "" : value.Trim(); }
        }

        public string UserName
        {
            get { return fUserName; }
            set { fUserName = (value == null) ? "" : value; }
        }

        public string Password
        {
            get { return fPassword; }
            set { fPassword = (value == null) ? "" : value; }
        }

        public string ServerAddr
        {
            get { return fServerAddr; }
            set { fServerAddr = (value == null) ? "" : value; }
        }

        public ServerType ServerType
        {
            get { return fServerType; }
            set { fServerType = value; }
        }

        public AccountStatus Status
        {
            get { return fStatus; }
        }

        public EmailContact ToEmailContact()
        {
            return new EmailContact(fEmailAddr, fEmailAddr);
        }

        public void ToStream(Stream stream, AccountFieldType[] fields)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            IOUtils.WriteUTF8WithByteLeng(writer, fEmailAddr);
            writer.Write((byte)fields.Length);
            foreach (AccountFieldType field in fields)
            {
                writer.Write((byte)field);
                switch (field)
                {
                    case AccountFieldType.ServerType: writer.Write((byte)fServerType); break;
                    case AccountFieldType.ServerAddr: IOUtils.WriteUTF8WithByteLeng(writer, fServerAddr); break;
                    case AccountFieldType.Username: IOUtils.WriteUTF8WithByteLeng(writer, fUserName); break;
                    case AccountFieldType.Password: IOUtils.WriteUTF8WithByteLeng(writer, fPassword); break;
                    case AccountFieldType.Status: writer.Write((byte)fStatus); break;
                }
            }
            writer.Flush();
        }

        #region IStorable

        public void ToStream(Stream stream)
        {
            ToStream(stream, ALL_FIELDS);
        }

        public void FromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            fEmailAddr = IOUtils.ReadUTF8WithByteLeng(reader);
            for (int n = reader.ReadByte(); n > 0; n--)
            {
                switch ((AccountFieldType)reader.ReadByte())
                {
                    case AccountFieldType.ServerType: fServerType = (ServerType)reader.ReadByte(); break;
                    case AccountFieldType.ServerAddr: fServerAddr = IOUtils.ReadUTF8WithByteLeng(reader); break;
                    case AccountFieldType.Username: fUserName = IOUtils.ReadUTF8WithByteLeng(reader); break;
                    case AccountFieldType.Password: fPassword = IOUtils.ReadUTF8WithByteLeng(reader); break;
                    case AccountFieldType.Status: fStatus = (AccountStatus)reader.ReadByte(); break;
                    default: throw new EmailException("Unknown account field");
                }
            }
        }

        public int NumOfColumn
        {
            get { return Constants.ACC_DATA_COLUMNS.Length; }
        }

        public string TableName
        {
            get { return Constants.ACCNT_TABLE_NAME; }
        }

        public int[] KeyIdx
        {
            get { return Constants.ACC_KEYS; }
        }

        public string ColNameAt(int idx)
        {
            return Constants.ACC_DATA_COLUMNS[idx];
        }

        public object DataAt(int idx)
        {
            switch (idx)
            {
                case 0: return fEmailAddr;
                case 1: return (byte)fServerType;
                case 2: return fServerAddr;
                case 3: return fUserName;
                case 4: return fPassword;
                case 5: return (byte)fStatus;
                default: throw new EmailException("Index out of bound: " + idx);
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            EmailAccount account = obj as EmailAccount;
            return account != null && account.fEmailAddr == fEmailAddr;
        }

        public override int GetHashCode()
        {
            return fEmailAddr.GetHashCode();
        }

        #region ISmartListEntry

        public Image Icon
        {
            get { return ImageResources.INSTANCE.Get("_ICON"); }
        }

        public Image SecondaryIcon
        {
            get { return AbstractImageResources.EMPTY_IMAGE; }
        }

        public int NumOfTextLines
        {
            get { return 1; }
        }

        public string LineTextAt(int index)
        {
            return fEmailAddr;
        }

        public Color LineForeColorAt(int index)
        {
            return Color.Black;
        }

        public string AdditionalInfoText
        {
            get { return Constants.ACCNT_STATUS_TEXT[(byte)fStatus]; }
        }

        public Color AdditionalInfoForeColor
        {
            get { return fStatus == AccountStatus.OK ? Color.Black : Color.Red; }
        }

        public bool IsCheckable
        {
            get { return true; }
        }

        public int CompareTo(object obj)
        {
            EmailAccount account = obj as EmailAccount;
            return account == null ? -1 : fEmailAddr.CompareTo(account.fEmailAddr);
        }

        #endregion
    }
}
