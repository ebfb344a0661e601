using System.Collections;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// The provider of lists given no other: the input is a collection (or a dictionary, whose
	/// values are taken) and its list entries are the rows.
	/// </summary>
	internal class DefaultListContentProvider : ISmartListContentProvider
	{
		public ISmartListEntry[] GetEntries(object obj)
		{
			IEnumerable items = (obj is IDictionary) ? ((IDictionary)obj).Values : obj as IEnumerable;
			ArrayList entries = new ArrayList();
			if (items != null)
			{
				foreach (object o in items)
				{
					if (o is ISmartListEntry) entries.Add(o);
				}
			}
			return (ISmartListEntry[])entries.ToArray(typeof(ISmartListEntry));
		}
	}
}
