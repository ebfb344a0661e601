/*
 * A per-user table store kept in plain files: one directory per user under the store directory,
 * one file per table. Rows are IStorable objects written with ToStream and read back by creating
 * the table's row type and calling FromStream; a row is found by the values of its key columns.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Data
{
	public class DataStore
	{
		private class Table
		{
			internal Type RowType;
			internal ArrayList Keys = new ArrayList();
			internal Hashtable Rows = new Hashtable();
		}

		private readonly string fRoot;
		private string fUserDir;
		private Hashtable fTables = new Hashtable();
		private readonly object fLock = new object();

		public DataStore(string dir)
		{
			fRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir);
		}

		public bool Opened
		{
			get { return fUserDir != null; }
		}

		public void OpenUserStore(string userID)
		{
			lock (fLock)
			{
				CloseUserStore();
				foreach (char c in Path.GetInvalidFileNameChars())
					userID = userID.Replace(c, '_');
				string dir = Path.Combine(fRoot, userID);
				try
				{
					Directory.CreateDirectory(dir);
				}
				catch (Exception e)
				{
					throw new DataStoreException("Can not open the store of " + userID, e);
				}
				fUserDir = dir;
			}
		}

		public void CloseUserStore()
		{
			lock (fLock)
			{
				fTables.Clear();
				fUserDir = null;
			}
		}

		public bool HasTable(string name)
		{
			lock (fLock)
			{
				return Opened && (fTables.ContainsKey(name) || File.Exists(TableFile(name)));
			}
		}

		public void CreateTable(string name, Type rowType, string[] columns, Type[] types, int[] keyIdx)
		{
			lock (fLock)
			{
				Table t = new Table();
				t.RowType = rowType;
				fTables[name] = t;
				Save(name, t);
			}
		}

		public void LoadTable(string name, Type rowType)
		{
			lock (fLock)
			{
				CheckOpened();
				Table t = new Table();
				t.RowType = rowType;
				string file = TableFile(name);
				if (File.Exists(file))
				{
					try
					{
						using (BinaryReader reader = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
						{
							int count = reader.ReadInt32();
							for (int i = 0; i < count; i++)
							{
								string key = reader.ReadString();
								t.Keys.Add(key);
								t.Rows[key] = reader.ReadBytes(reader.ReadInt32());
							}
						}
					}
					catch (Exception e)
					{
						throw new DataStoreException("Can not load table " + name, e);
					}
				}
				fTables[name] = t;
			}
		}

		public IEnumerator SelectAll(string name)
		{
			ArrayList rows = new ArrayList();
			lock (fLock)
			{
				Table t = GetTable(name);
				foreach (string key in t.Keys)
				{
					IStorable row = (IStorable)Activator.CreateInstance(t.RowType, true);
					row.FromStream(new MemoryStream((byte[])t.Rows[key]));
					rows.Add(row);
				}
			}
			return rows.GetEnumerator();
		}

		/// <summary>
		/// Adds a row; a stored row with the same key is replaced.
		/// </summary>
		public void Insert(IStorable row)
		{
			Put(row);
		}

		/// <summary>
		/// Replaces the row with the same key, or adds it when there is none.
		/// </summary>
		public void Update(IStorable row)
		{
			Put(row);
		}

		private void Put(IStorable row)
		{
			lock (fLock)
			{
				Table t = GetTable(row.TableName);
				string key = KeyOf(row);
				if (!t.Rows.ContainsKey(key))
					t.Keys.Add(key);
				t.Rows[key] = ToBytes(row);
				Save(row.TableName, t);
			}
		}

		public void Delete(IStorable row)
		{
			lock (fLock)
			{
				Table t = GetTable(row.TableName);
				string key = KeyOf(row);
				if (!t.Rows.ContainsKey(key))
					return;
				t.Keys.Remove(key);
				t.Rows.Remove(key);
				Save(row.TableName, t);
			}
		}

		public void DeleteAll(string name)
		{
			lock (fLock)
			{
				Table t = GetTable(name);
				t.Keys.Clear();
				t.Rows.Clear();
				Save(name, t);
			}
		}

		private void CheckOpened()
		{
			if (!Opened)
				throw new DataStoreException("No user store is opened");
		}

		private Table GetTable(string name)
		{
			CheckOpened();
			Table t = (Table)fTables[name];
			if (t == null)
				throw new DataStoreException("Table " + name + " is not created or loaded");
			return t;
		}

		private string TableFile(string name)
		{
			return Path.Combine(fUserDir, name + ".tbl");
		}

		private static string KeyOf(IStorable row)
		{
			StringBuilder key = new StringBuilder();
			foreach (int idx in row.KeyIdx)
			{
				object o = row.DataAt(idx);
				if (o is DateTime)
					key.Append(((DateTime)o).Ticks);
				else if (o is byte[])
					key.Append(Convert.ToBase64String((byte[])o));
				else
					key.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
				key.Append('\u0001');
			}
			return key.ToString();
		}

		private static byte[] ToBytes(IStorable row)
		{
			MemoryStream ms = new MemoryStream();
			row.ToStream(ms);
			return ms.ToArray();
		}

		private void Save(string name, Table t)
		{
			CheckOpened();
			string file = TableFile(name);
			try
			{
				using (BinaryWriter writer = new BinaryWriter(File.Create(file + ".new"), Encoding.UTF8))
				{
					writer.Write(t.Keys.Count);
					foreach (string key in t.Keys)
					{
						byte[] data = (byte[])t.Rows[key];
						writer.Write(key);
						writer.Write(data.Length);
						writer.Write(data);
					}
				}
				if (File.Exists(file))
					File.Delete(file);
				File.Move(file + ".new", file);
			}
			catch (Exception e)
			{
				throw new DataStoreException("Can not save table " + name, e);
			}
		}
	}
}
