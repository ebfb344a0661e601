using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Xunit;

namespace Brinora.Telvonex.Tests
{
    public class NetTests
    {
        private static readonly byte[] ID12 = Encoding.UTF8.GetBytes("12");

        [Fact]
        public void MoPacketEncodesAndDecodesEachHeaderForm()
        {
            // generic: [type][recipient][0][idLen][id][payload]
            MoPacket chat = new MoPacket(MessageType.CHAT, 0u, "12", new byte[] { 9, 8 }, DeviceType.MOBILE);
            byte[] bytes = { 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 2, ID12[0], ID12[1], 9, 8 };
            Assert.Equal(bytes, chat.ToByte());
            MoPacket back = MoPacket.Create(bytes, bytes.Length);
            Assert.Equal(MessageType.CHAT, back.Type);
            Assert.Equal("12", back.MessageID);
            Assert.Equal(new byte[] { 9, 8 }, back.Payload);
            Assert.Equal(DeviceType.MOBILE, back.DeviceType);
            Assert.Equal(new MoRouteInfo(MessageType.CHAT), back.RouteInfo);

            // SYSTEM: the SysMsgType sits in the recipient word, no message ID
            MoPacket ping = new MoPacket(MessageType.SYSTEM, SysMsgType.PINGPONG, Net.MoNet.Constants.PING_BYTES);
            bytes = new byte[] { 0, 0, 0, 0, 0, 0, 0, 4, 0, 0, 0, 0, (byte)'P' };
            Assert.Equal(bytes, ping.ToByte());
            back = MoPacket.Create(bytes, bytes.Length);
            Assert.True(back.IsSysMsgType(SysMsgType.PINGPONG));
            Assert.False(back.IsSysMsgType(SysMsgType.LOGIN));
            Assert.Equal("", back.MessageID);
            Assert.Equal(new byte[] { (byte)'P' }, back.Payload);

            // desktop-bound: MOBILE_DESKTOP outside, the real type after the ID; Desktop is DESKTOP
            MoPacket toDesk = new MoPacket(MessageType.FILE, 0u, "12", new byte[] { 1 }, DeviceType.Desktop);
            Assert.Equal(new byte[] { 0, 0, 0, 20, 0, 0, 0, 0, 0, 0, 0, 0, 2, ID12[0], ID12[1], 0, 0, 0, 5, 1 }, toDesk.ToByte());
            bytes = new byte[] { 0, 0, 0, 21, 0, 0, 0, 0, 0, 0, 0, 0, 2, ID12[0], ID12[1], 0, 0, 0, 5, 1 };
            back = MoPacket.Create(bytes, bytes.Length);
            Assert.Equal(MessageType.FILE, back.Type);
            Assert.Equal(DeviceType.DESKTOP, back.DeviceType);
            Assert.Equal("12", back.MessageID);
            Assert.Equal(new byte[] { 1 }, back.Payload);

            // ONDELIVERYFAILURE: a 16-byte header, then the failed packet as it was sent
            MemoryStream failure = new MemoryStream();
            failure.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0, 5, 0, 0, 0, 0, 0, 0, 0, 0 }, 0, 16);
            failure.Write(chat.ToByte(), 0, chat.ToByte().Length);
            back = MoPacket.Create(failure.ToArray(), (int)failure.Length);
            Assert.True(back.IsSysMsgType(SysMsgType.ONDELIVERYFAILURE));
            Assert.Equal(chat.ToByte(), back.Payload);
        }

        // The app singleton (and its renderer) is built by whichever thread touches it first, so the tests
        // that need it run in an application domain of their own.
        private static AppDomain gDomain;

        private static void Isolated(string scenario)
        {
            lock (typeof(NetTests))
            {
                if (gDomain == null) gDomain = AppDomain.CreateDomain("NetTests", null, AppDomain.CurrentDomain.SetupInformation);
            }
            Runner runner = (Runner)gDomain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            string failure = runner.Run(scenario);
            Assert.True(failure == null, failure);
        }

        public class Runner : MarshalByRefObject
        {
            public string Run(string scenario)
            {
                try
                {
                    typeof(NetTests).GetMethod(scenario, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
                    return null;
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    return e.InnerException.ToString();
                }
            }
        }

        [Fact]
        public void PasskeyHoldsPasswordMd5VersionAndUserName()
        {
            Isolated(nameof(Passkey));
        }

        [Fact]
        public void LoginResultsMapAndOnlineTrafficReachesTheHandlers()
        {
            Isolated(nameof(LoginAndTraffic));
        }

        private static void Passkey()
        {
            byte[] key = MoApp.INST.Communicator.GenPasskey("alice@users.example", "secret");
            Assert.Equal(128, key.Length);
            Assert.Equal(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("secret")), Sub(key, 0, 16));
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0 }, Sub(key, 16, 8));
            Assert.Equal("alice@users.example", Encoding.ASCII.GetString(key, 24, 104).TrimEnd('\0'));
            Assert.Equal(0, key[24 + "alice@users.example".Length]);
        }

        private static void LoginAndTraffic()
        {
            ICommunicator comm = MoApp.INST.Communicator;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            byte[] passKey = comm.GenPasskey("alice@users.example", "secret");
            try
            {
                Assert.Equal(AuthenticateResult.WRONG_USERNAME_PWD, Login(comm, listener, port, passKey, LoginResult.WRONG_USERNAME_PWD, null));
                Assert.Equal(AuthenticateResult.BANNED, Login(comm, listener, port, passKey, LoginResult.BANNED, null));
                Assert.Equal(AuthenticateResult.SERVER_BUSY, Login(comm, listener, port, passKey, LoginResult.SERVER_MAXIMUM_REACHED, null));
                Assert.Equal(AuthenticateResult.SERVER_MAINTENANCE, Login(comm, listener, port, passKey, LoginResult.SERVER_MAINTAINANCE, null));
                Assert.True(comm.IsOffline);

                NetworkStream[] server = new NetworkStream[1];
                Assert.Equal(AuthenticateResult.SUCCEEDED, Login(comm, listener, port, passKey, LoginResult.SUCCEED, server));
                Assert.True(comm.IsOnline);
                UserStatus status = ((Communicator)comm).UserStatus;
                Assert.Equal(UserLevel.VIP, status.UserLevel);
                Assert.Equal(UserFlag.GIFT, status.UserFlag);
                Assert.Equal(0, status.Balance);
                Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(86400), status.DueTime);
                OnlineTraffic(comm, server[0]);
            }
            finally
            {
                comm.Disconnect();
                listener.Stop();
            }
        }

        private static void OnlineTraffic(ICommunicator comm, NetworkStream server)
        {
            ReplyHandler handler = new ReplyHandler();
            comm.RegisterProcessor(handler);

            // a request carries a fresh ID; a "-ID." reply finds its param, an unknown "-ID" is dropped
            handler.Request(new byte[] { 1, 2 }, "param");
            MoPacket request = ReadPacket(server);
            Assert.Equal(MessageType.MOCALLBACK, request.Type);
            Assert.Equal(new byte[] { 1, 2 }, request.Payload);
            Assert.False(string.IsNullOrEmpty(request.MessageID));
            Write(server, new MoPacket(MessageType.MOCALLBACK, 0u, "-" + request.MessageID + ".", new byte[] { 3 }, DeviceType.MOBILE).ToByte());
            Write(server, new MoPacket(MessageType.MOCALLBACK, 0u, "-999", new byte[] { 4 }, DeviceType.MOBILE).ToByte());
            Write(server, new MoPacket(MessageType.MOCALLBACK, 0u, "42", new byte[] { 5 }, DeviceType.MOBILE).ToByte());

            // a delivery failure wraps the failed packet after a 16-byte header and is routed by its own type
            MemoryStream failure = new MemoryStream();
            failure.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0, 5, 0, 0, 0, 0, 0, 0, 0, 0 }, 0, 16);
            byte[] inner = new MoPacket(MessageType.MOCALLBACK, 0u, "55", new byte[] { 7 }, DeviceType.MOBILE).ToByte();
            failure.Write(inner, 0, inner.Length);
            Write(server, failure.ToArray());

            Assert.True(handler.Failed.Wait(20000));
            Assert.Equal(new[] { request.MessageID + "=param:3", "42=:5" }, handler.Seen.ToArray());
            Assert.Equal("55", handler.FailedPacket.MessageID);
            Assert.Equal(new byte[] { 7 }, handler.FailedPacket.Payload);

            // the offline buffer keeps packets in the user store until they are sent and cleared
            string user = "nettest" + Guid.NewGuid().ToString("N");
            MoApp.INST.DataStore.OpenUserStore(user);
            try
            {
                MoApp.INST.OfflinePacketBuffer.Load();
                handler.Buffer(new byte[] { 6 });
                PacketBuffer reloaded = PacketBufferFactory.CreatePacektBuffer();
                reloaded.Load();
                IPacket buffered = (IPacket)Assert.Single(reloaded.Packets);
                comm.Send(buffered);
                MoPacket sent = ReadPacket(server);
                Assert.Equal(MessageType.MOCALLBACK, sent.Type);
                Assert.Equal(buffered.MessageID, sent.MessageID);
                Assert.Equal(new byte[] { 6 }, sent.Payload);
                MoApp.INST.OfflinePacketBuffer.Clear();
                reloaded.Load();
                Assert.Empty(reloaded.Packets);
            }
            finally
            {
                MoApp.INST.DataStore.CloseUserStore();
                Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".store", user), true);
            }

            // logging out sends the notice before the stream closes
            comm.Disconnect();
            Assert.True(ReadPacket(server).IsSysMsgType(SysMsgType.LOGOUTNOTICE));
        }

        private static AuthenticateResult Login(ICommunicator comm, TcpListener listener, int port, byte[] passKey, LoginResult result, NetworkStream[] keep)
        {
            byte[] received = null;
            Task<TcpClient> server = Task.Run(() =>
            {
                TcpClient client = listener.AcceptTcpClient();
                NetworkStream s = client.GetStream();
                s.ReadTimeout = 20000;
                received = Read(s);
                MemoryStream payload = new MemoryStream();
                BinaryWriter w = new BinaryWriter(payload);
                Util.IOUtils.WriteInt32(w, (int)result);
                foreach (int v in new[] { 1, 1, -5, 86400, 172800 }) Util.IOUtils.WriteInt32(w, v);
                Write(s, new MoPacket(MessageType.SYSTEM, SysMsgType.LOGINRESULT, payload.ToArray()).ToByte());
                return client;
            });
            comm.StartWorkerThread();
            Assert.True(comm.Connect("127.0.0.1", port, false));
            AuthenticateResult res = comm.Authenticate(passKey);
            TcpClient c = server.Result;
            MoPacket login = MoPacket.Create(received, received.Length);
            Assert.True(login.IsSysMsgType(SysMsgType.LOGIN));
            Assert.Equal(passKey, login.Payload);
            if (keep != null) keep[0] = c.GetStream(); else c.Close();
            return res;
        }

        private static byte[] Sub(byte[] a, int start, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(a, start, r, 0, len);
            return r;
        }

        private static byte[] Read(NetworkStream s)
        {
            BinaryReader r = new BinaryReader(s);
            return r.ReadBytes(IPAddress.NetworkToHostOrder(r.ReadInt32()));
        }

        private static MoPacket ReadPacket(NetworkStream s)
        {
            byte[] data = Read(s);
            return MoPacket.Create(data, data.Length);
        }

        private static void Write(NetworkStream s, byte[] packet)
        {
            BinaryWriter w = new BinaryWriter(s);
            w.Write(IPAddress.HostToNetworkOrder(packet.Length));
            w.Write(packet);
            w.Flush();
        }

        private class RawPacket : IDataPacket
        {
            private readonly byte[] fData;
            public RawPacket(byte[] data) { fData = data; }
            public byte[] ToByte() { return fData; }
        }

        private class ReplyHandler : AbstractMoPacketHandler, IPacketProcessor
        {
            public readonly ArrayList Seen = ArrayList.Synchronized(new ArrayList());
            public readonly ManualResetEventSlim Failed = new ManualResetEventSlim();
            public IPacket FailedPacket;
            void IPacketProcessor.Process(IPacket packet)
            {
                Process(packet);
                if (packet.IsFailedPacket) { FailedPacket = packet; Failed.Set(); }
            }
            protected override ILog ChildLogger { get { return LogManager.GetLogger(typeof(ReplyHandler)); } }
            public override RouteInfo[] GetPacketsRouteInfo() { return new RouteInfo[] { new MoRouteInfo(MessageType.MOCALLBACK) }; }
            public void Request(byte[] payload, object param) { SendRequest(new RawPacket(payload), null, param); }
            public void Buffer(byte[] payload) { BufferPacket(new RawPacket(payload)); }
            protected override void DoProcessPacket(IPacket packet, string messageID)
            {
                Seen.Add(messageID + "=" + GetReplyParam(messageID) + ":" + packet.Payload[0]);
            }
        }
    }
}
