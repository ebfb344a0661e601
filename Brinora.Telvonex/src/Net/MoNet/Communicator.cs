/*
 * Implements the MoNet protocol on top of AbstractCommunicator. It builds the login passkey and
 * the ping, login and logout packets, and interprets the server's replies. Incoming data is parsed
 * into MoPacket objects. Pongs are consumed here, delivery-failure notices are unwrapped into the
 * packet that failed, and everything else goes to DispatchPacket. A login result fills the
 * UserStatus held by this instance and sets AuthenticateResult.
 */
using System;
using System.Text;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Util;
using System.Net;
using System.IO;
using System.Security.Cryptography;

namespace Brinora.Telvonex.Net.MoNet
{
    public class Communicator : AbstractCommunicator
    {
        public UserStatus UserStatus
        {
            get { return fUserStatus; }
        }

        private UserStatus fUserStatus;

        public override Protocal Protocal
        {
            get { return Protocal.MoNet; }
        }

        #region Constructor

        public Communicator()
        {
            fUserStatus = new UserStatus();
        }

        #endregion

        #region ICommunicator methods

        public override byte[] GenPasskey(string userName, string pwd)
        {
            // The 128-byte passkey is laid out as follows. Bytes 0-15 hold the MD5 of the UTF-8
            // password, bytes 16-19 the integer 1 in big-endian order, and bytes 20-23 zero. Bytes
            // 24-127 hold the ASCII user name cut to 104 bytes, and any unused tail stays zero.
            byte[] payload = new byte[128];

            byte[] md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(pwd));
            Array.Copy(md5, 0, payload, 0, md5.Length);

            // HostToNetworkOrder(1) gives the bytes 00 00 00 01 on any host.
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(1)), 0, payload, 16, 4);

            payload[20] = payload[21] = payload[22] = 0;

            payload[23] = 0;

            byte[] bUserName = Encoding.ASCII.GetBytes(userName);
            // 24 plus 104 reaches exactly 128, so longer names are truncated rather than
            // overrunning the array. Encoding.ASCII turns non-ASCII characters into '?'.
            Array.Copy(bUserName, 0, payload, 24, bUserName.Length > 104 ? 104 : bUserName.Length);

            return payload;
        }

        protected override void SendPingPacket()
        {
            this.Send(new MoPacket(MessageType.SYSTEM, SysMsgType.PINGPONG, Constants.PING_BYTES));
        }

        protected override byte[] CreatePingPacket()
        {
            return new MoPacket(MessageType.SYSTEM, SysMsgType.PINGPONG, Constants.PING_BYTES).ToByte();
        }

        protected override byte[] CreateAuthenticatePacket(byte[] passKey)
        {
            return new MoPacket(MessageType.SYSTEM, SysMsgType.LOGIN, passKey).ToByte();
        }

        protected override void OnDataReceived(byte[] data, int len)
        {
            try
            {
                MoPacket packet = MoPacket.Create(data, len);

                // A pong only reaches PongRecved and is never dispatched.
                if (packet.IsSysMsg && packet.IsSysMsgType(SysMsgType.PINGPONG))
                {
                    this.PongRecved();
                    return;
                }
                else if (packet.IsSysMsg && packet.IsSysMsgType(SysMsgType.ONDELIVERYFAILURE))
                {
                    // The failure notice's payload is itself a packet, so it is parsed again and
                    // flagged, and receivers see the original message marked as failed.
                    packet = MoPacket.Create(packet.Payload, packet.Payload.Length);
                    packet.IsFailedPacket = true;
                }

                this.DispatchPacket(packet);
            }
            catch (Exception e)
            {
                // Parse or dispatch errors are logged with an empty message and do not leave this
                // method.
                if (Logger.IsErrorEnabled)
                    Logger.Error("", e);
            }
        }

        protected override void OnAuthenticateResultRecved(byte[] data, int len)
        {
            MoPacket packet = MoPacket.Create(data, len);

            // A packet other than LOGINRESULT leaves AuthenticateResult unchanged.
            if (packet.IsSysMsg && packet.IsSysMsgType(SysMsgType.LOGINRESULT))
            {
                MoBinaryReader reader = new MoBinaryReader(new System.IO.MemoryStream(packet.Payload));

                // Each field is a big-endian Int32, and the result code uses only its low byte. A
                // code with no case below leaves AuthenticateResult as it was.
                switch ((LoginResult)(byte)reader.ReadInt32())
                {
                    case LoginResult.SUCCEED:
                        // On success, five more Int32 fields follow in this order: level, flag,
                        // balance, due time and expire time. The two times are converted from
                        // timestamps.
                        this.UserStatus.UserLevel = (UserLevel)(byte)reader.ReadInt32();
                        this.UserStatus.UserFlag = (UserFlag)(byte)reader.ReadInt32();
                        this.UserStatus.Balance = reader.ReadInt32();
                        this.UserStatus.DueTime = TimeConverter.TimeStampToDateTime(reader.ReadInt32());
                        this.UserStatus.ExpireTime = TimeConverter.TimeStampToDateTime(reader.ReadInt32());
                        this.AuthenticateResult = Net.AuthenticateResult.SUCCEEDED;
                        break;
                    case LoginResult.WRONG_USERNAME_PWD:
                        this.AuthenticateResult = Brinora.Telvonex.Net.AuthenticateResult.WRONG_USERNAME_PWD;
                        break;
                    case LoginResult.BANNED:
                        this.AuthenticateResult = Brinora.Telvonex.Net.AuthenticateResult.BANNED;
                        break;
                    case LoginResult.SERVER_MAXIMUM_REACHED:
                        this.AuthenticateResult = Brinora.Telvonex.Net.AuthenticateResult.SERVER_BUSY;
                        break;
                    case LoginResult.SERVER_MAINTAINANCE:
                        this.AuthenticateResult = Brinora.Telvonex.Net.AuthenticateResult.SERVER_MAINTENANCE;
                        break;
                }
            }
        }

        protected override byte[] CreateLogoutPacket()
        {
            // The logout notice carries an empty payload.
            return new MoPacket(MessageType.SYSTEM, SysMsgType.LOGOUTNOTICE, new byte[0]).ToByte();
        }

        protected override ILog ChildLogger
        {
            get { return Logger; }
        }

        #endregion

        #region Members

        /// <summary>
        /// One logger is shared by all instances and exposed to the base class through ChildLogger.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger(typeof(Communicator));

        #endregion
    }
}
