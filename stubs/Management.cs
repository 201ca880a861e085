// Stand-in for System.Management (WMI), which is not on this machine. It answers the query
// "SELECT * FROM Win32_Account WHERE Name = '...'" from this machine's own accounts: each user of
// /etc/passwd is an account with SIDType 1, each group of /etc/group one with SIDType 2, users first.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementObjectSearcher : IDisposable
	{
		protected string m_query;

		public ManagementObjectSearcher(string query)
		{
			m_query = query;
		}

		public ManagementObjectCollection Get()
		{
			// the name is read back as the query escaped it: \\ for \ and \' for '
			Match match = Regex.Match(m_query, @"FROM\s+Win32_Account\s+WHERE\s+Name\s*=\s*'((?:[^'\\]|\\.)*)'", RegexOptions.IgnoreCase);
			if (!match.Success)
				throw new NotSupportedException(String.Format("Unsupported query ({0})", m_query));

			string name = Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1");

			ArrayList accounts = new ArrayList();
			AddAccounts(accounts, "/etc/passwd", name, 1);
			AddAccounts(accounts, "/etc/group", name, 2);
			return new ManagementObjectCollection(accounts);
		}

		// nothing is held open for a query here
		public void Dispose()
		{
		}

		static void AddAccounts(ArrayList accounts, string path, string name, byte sidType)
		{
			foreach (string line in File.ReadAllLines(path))
			{
				string account = line.Split(':')[0];
				if (0 == String.Compare(account, name, true))
				{
					Hashtable properties = new Hashtable();
					properties["Name"] = account;
					properties["SIDType"] = sidType;
					accounts.Add(new ManagementObject(properties));
				}
			}
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		protected ArrayList m_objects;

		internal ManagementObjectCollection(ArrayList objects)
		{
			m_objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return m_objects.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class ManagementObject
	{
		protected Hashtable m_properties;

		internal ManagementObject(Hashtable properties)
		{
			m_properties = properties;
		}

		public object this[string name]
		{
			get { return m_properties[name]; }
		}
	}
}
