// Stand-in for the app's server: a table kept as a tab-separated text file in the data folder, one row a
// line ("#" lines are comments). Read on every look-up, so it may be edited while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class DataFile {
		private readonly string fFile, fHeader;

		public DataFile(string dataDir, string name, string header) {
			Directory.CreateDirectory(dataDir);
			fFile = Path.Combine(dataDir, name);
			fHeader = header;
		}

		public List<string[]> Rows() {
			lock (this) {
				List<string[]> rows = new List<string[]>();
				if (File.Exists(fFile))
					foreach (string line in File.ReadAllLines(fFile, Encoding.UTF8))
						if (line.Length > 0 && !line.StartsWith("#")) rows.Add(line.Split('\t'));
				return rows;
			}
		}

		// Reads the rows, lets change edit the list, and writes it back.
		public void Change(Action<List<string[]>> change) {
			lock (this) {
				List<string[]> rows = Rows();
				change(rows);
				List<string> lines = new List<string> { "# " + fHeader };
				foreach (string[] r in rows) lines.Add(string.Join("\t", r));
				File.WriteAllLines(fFile, lines.ToArray(), new UTF8Encoding(false));
			}
		}

		public string[] Find(Predicate<string[]> match) {
			return Rows().Find(match);
		}
	}
}
