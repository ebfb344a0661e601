using System;
using System.Collections;
using System.IO;
using System.Text;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Xunit;

namespace Brinora.Telvonex.Tests
{
    public class DataStoreTests : IDisposable
    {
        private readonly string fDir = Path.Combine(Path.GetTempPath(), "ds" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(fDir)) Directory.Delete(fDir, true);
        }

        private static MoPacket Row(string id, string text)
        {
            return new MoPacket(MessageType.CHAT, 0u, id, Encoding.UTF8.GetBytes(text), DeviceType.MOBILE);
        }

        private static string Rows(DataStore store)
        {
            StringBuilder sb = new StringBuilder();
            IEnumerator e = store.SelectAll(Net.Constants.OFFLINE_BUF_TABLE);
            while (e.MoveNext())
            {
                MoPacket p = (MoPacket)e.Current;
                sb.Append(p.MessageID).Append('=').Append(Encoding.UTF8.GetString(p.Payload)).Append(' ');
            }
            return sb.ToString().Trim();
        }

        private static void Create(DataStore store)
        {
            store.CreateTable(Net.Constants.OFFLINE_BUF_TABLE, typeof(MoPacket), Net.Constants.OFFLINE_BUF_DATA_COLUMNS,
                Net.Constants.OFFLINE_BUF_DATA_TYPES, Net.Constants.OFFLINE_BUF_KEYS);
        }

        [Fact]
        public void TableRowsAreKeyedPersistedAndKeptPerUser()
        {
            DataStore store = new DataStore(fDir);
            Assert.False(store.Opened);
            Assert.Throws<DataStoreException>(() => store.Insert(Row("1", "a")));

            store.OpenUserStore("alice@users.example");
            Assert.True(store.Opened);
            Assert.False(store.HasTable(Net.Constants.OFFLINE_BUF_TABLE));
            Create(store);
            store.Insert(Row("1", "a"));
            store.Insert(Row("2", "b"));
            store.Insert(Row("3", "c"));
            store.Update(Row("2", "B"));
            store.Update(Row("4", "d"));
            store.Delete(Row("1", "other content, same key"));
            Assert.Equal("2=B 3=c 4=d", Rows(store));

            store.OpenUserStore("bob@users.example");
            Assert.False(store.HasTable(Net.Constants.OFFLINE_BUF_TABLE));
            Create(store);
            store.Insert(Row("9", "z"));
            store.CloseUserStore();
            Assert.False(store.Opened);

            DataStore reopened = new DataStore(fDir);
            reopened.OpenUserStore("alice@users.example");
            Assert.True(reopened.HasTable(Net.Constants.OFFLINE_BUF_TABLE));
            reopened.LoadTable(Net.Constants.OFFLINE_BUF_TABLE, typeof(MoPacket));
            Assert.Equal("2=B 3=c 4=d", Rows(reopened));

            reopened.DeleteAll(Net.Constants.OFFLINE_BUF_TABLE);
            reopened.LoadTable(Net.Constants.OFFLINE_BUF_TABLE, typeof(MoPacket));
            Assert.Equal("", Rows(reopened));
            reopened.OpenUserStore("bob@users.example");
            reopened.LoadTable(Net.Constants.OFFLINE_BUF_TABLE, typeof(MoPacket));
            Assert.Equal("9=z", Rows(reopened));
        }
    }
}
