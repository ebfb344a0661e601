// Stand-in for the app's server: the accounts, kept in one tab-separated text file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class Account {
		public string Id;
		public string Password;
		public bool Banned;
		public int Level;
		public int Flag;
		public int Balance;
		public string Email;
	}

	// accounts.txt, one account a line: id, password, banned (0/1), level, flag, balance, e-mail.
	// The file is read on every look-up, so it may be edited while the server runs.
	public class AccountStore {
		private const string HEADER = "# id\tpassword\tbanned\tlevel\tflag\tbalance\temail";
		private readonly string fFile;
		private readonly object fLock = new object();

		public AccountStore(string dataDir) {
			Directory.CreateDirectory(dataDir);
			fFile = Path.Combine(dataDir, "accounts.txt");
		}

		public Account Find(string id) {
			if (id == null) return null;
			lock (fLock) {
				Account a;
				return Load().TryGetValue(id.ToLowerInvariant(), out a) ? a : null;
			}
		}

		// Adds a new account; false if the ID is taken.
		public bool Add(Account account) {
			lock (fLock) {
				Dictionary<string, Account> all = Load();
				account.Id = account.Id.ToLowerInvariant();
				if (all.ContainsKey(account.Id)) return false;
				all[account.Id] = account;
				Save(all);
				return true;
			}
		}

		public void Update(string id, Action<Account> change) {
			lock (fLock) {
				Dictionary<string, Account> all = Load();
				Account a;
				if (!all.TryGetValue(id.ToLowerInvariant(), out a)) return;
				change(a);
				Save(all);
			}
		}

		private Dictionary<string, Account> Load() {
			Dictionary<string, Account> all = new Dictionary<string, Account>();
			if (!File.Exists(fFile)) return all;
			foreach (string line in File.ReadAllLines(fFile, Encoding.UTF8)) {
				string[] f = line.Split('\t');
				if (line.StartsWith("#") || f.Length < 6) continue;
				Account a = new Account {
					Id = f[0].ToLowerInvariant(), Password = f[1], Banned = f[2] == "1",
					Level = int.Parse(f[3]), Flag = int.Parse(f[4]), Balance = int.Parse(f[5]),
					Email = f.Length > 6 ? f[6] : ""
				};
				all[a.Id] = a;
			}
			return all;
		}

		private void Save(Dictionary<string, Account> all) {
			List<string> lines = new List<string> { HEADER };
			foreach (Account a in all.Values)
				lines.Add(string.Join("\t", a.Id, a.Password, a.Banned ? "1" : "0", a.Level, a.Flag, a.Balance, a.Email));
			File.WriteAllLines(fFile, lines.ToArray(), new UTF8Encoding(false));
		}
	}
}
