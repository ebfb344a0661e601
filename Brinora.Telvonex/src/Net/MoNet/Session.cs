/*
 * Holds a user's account level, balance, flags and due and expiry dates as a mutable record. Also
 * defines the network error types, including one that records the two protocols that failed to
 * match. Only Balance checks its input.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Net.MoNet
{
    #region User Status

    public class UserStatus
    {
        private UserLevel fUserLevel;
        private int fBalance;
        private UserFlag fUserFlag;

        private DateTime fExpireTime;
        private DateTime fDueTime;

        public UserLevel UserLevel
        {
            get { return fUserLevel; }
            set { fUserLevel = value; }
        }

        public int Balance
        {
            get { return fBalance; }
            // Negative balances are clamped: setting -5 stores 0, while 0 or 12 are stored as
            // given.
            set { if (value < 0) fBalance = 0;
                else fBalance = value; }
        }

        public UserFlag UserFlag
        {
            get { return fUserFlag; }
            set { fUserFlag = value; }
        }

        public DateTime DueTime
        {
            get { return fDueTime; }
            set { fDueTime = value; }
        }

        public DateTime ExpireTime
        {
            get { return fExpireTime; }
            set { fExpireTime = value; }
        }

        /// <summary>
        /// Level and flag start at NORMAL; DueTime and ExpireTime are not set here and stay at
        /// DateTime.MinValue until assigned.
        /// </summary>
        public UserStatus()
        {
            fUserLevel = UserLevel.NORMAL;
            fBalance = 0;
            fUserFlag = UserFlag.NORMAL;
        }
    }

    #endregion
}

namespace Brinora.Telvonex.Net
{
    #region NetworkException and IncompatibleProtocalException
    public class NetworkException : Exception
    {
        public NetworkException(string msg) : base(msg) {}
        public NetworkException() : base() {}
    }

    public class IncompatibleProtocalException : NetworkException 
    {
        private Protocal fProtocal1, fProtocal2;

        public Protocal Protocal1
        {
            get { return fProtocal1;}
        }

        public Protocal Protocal2
        {
            get { return fProtocal2; }
        }

        /// <summary>
        /// Chains to the two-argument constructor so both protocols read Protocal.Unkown when no
        /// pair is known.
        /// </summary>
        public IncompatibleProtocalException() : this(Protocal.Unkown, Protocal.Unkown) {}
        /// <summary>
        /// Passes no message, so the parameterless NetworkException constructor runs and Message
        /// holds the default exception text.
        /// </summary>
        public IncompatibleProtocalException(Protocal protocal1, Protocal protocal2)
        {
            fProtocal1 = protocal1;
            fProtocal2 = protocal2;
        }
    }

    #endregion
}
