// Outlook host stand-in, not Outlook: a folder of an in-memory store and its items. A folder's
// Items raises ItemAdd when an item is saved into, moved into or copied into the folder. Restrict
// and Find understand the two DASL filters the add-in writes on a named string property:
//   @SQL=NOT("<schema>/<Name>/0x0000001f" IS NULL)   and   @SQL="<schema>/<Name>/0x0000001f" = 'value'
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class InMemoryFolder : Folder
    {
        internal InMemoryFolder(InMemoryStore pStore, string pName)
        {
            Store = pStore;
            Name = pName;
            Items = new InMemoryItems();
        }

        public string Name { get; private set; }

        public string StoreID { get { return Store.StoreID; } }

        public InMemoryStore Store { get; private set; }
        Store MAPIFolder.Store { get { return Store; } }

        /// <summary>Always the same collection, so ItemAdd handlers stay subscribed.</summary>
        public InMemoryItems Items { get; private set; }
        Items MAPIFolder.Items { get { return Items; } }

        internal void Add(InMemoryMailItem pItem)
        {
            Items.Append(pItem);
            Items.RaiseItemAdd(pItem);
        }

        internal void Remove(InMemoryMailItem pItem)
        {
            Items.Remove(pItem);
        }
    }

    /// <summary>A folder's items, or the items Restrict found.</summary>
    public class InMemoryItems : InMemoryCollection<InMemoryMailItem>, Items
    {
        private static readonly Regex NOT_NULL_FILTER = new Regex("^@SQL=NOT\\(\"(?<property>[^\"]+)\" IS NULL\\)$", RegexOptions.IgnoreCase);
        private static readonly Regex EQUALS_FILTER = new Regex("^@SQL=\"(?<property>[^\"]+)\" = '(?<value>(?:[^']|'')*)'$", RegexOptions.IgnoreCase);
        private static readonly Regex TYPED_NAMED_PROPERTY = new Regex("^(?<name>http://schemas\\.microsoft\\.com/mapi/(?:string|id)/.+)/0x(?<type>[0-9a-f]{8})$", RegexOptions.IgnoreCase);
        private const int PT_UNICODE = 0x1f;
        private const int PT_STRING8 = 0x1e;

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public object this[object pIndex]
        {
            get { return At(pIndex); }
        }

        public Items Restrict(string pFilter)
        {
            var found = new InMemoryItems();
            Array.ForEach(Array.FindAll(ToArray(), Matcher(pFilter)), found.Append);
            return found;
        }

        public object Find(string pFilter)
        {
            return Array.Find(ToArray(), Matcher(pFilter));
        }

        internal void RaiseItemAdd(object pItem)
        {
            ItemAdd?.Invoke(pItem);
        }

        /// <summary>
        /// The property path with its type suffix names a property-bag key; only values of a string
        /// type match a string-typed filter. Other filters throw as Outlook's parser does.
        /// </summary>
        private static Predicate<InMemoryMailItem> Matcher(string pFilter)
        {
            Match notNull = NOT_NULL_FILTER.Match(pFilter);
            Match equals = EQUALS_FILTER.Match(pFilter);
            Match filter = notNull.Success ? notNull : equals;
            Match property = TYPED_NAMED_PROPERTY.Match(filter.Groups["property"].Value);
            if (!filter.Success || !property.Success)
            {
                throw new COMException(string.Format("Cannot parse condition. Error at \"{0}\".", pFilter), unchecked((int)0x80020009));
            }

            string schemaName = property.Groups["name"].Value;
            int type = Convert.ToInt32(property.Groups["type"].Value, 16);
            string value = equals.Success ? equals.Groups["value"].Value.Replace("''", "'") : null;

            return item =>
            {
                object found;
                if (!item.PropertyAccessor.TryGetValue(schemaName, out found) || found == null)
                {
                    return false;
                }

                if ((type == PT_UNICODE || type == PT_STRING8) && !(found is string))
                {
                    return false;
                }

                return value == null || string.Equals(Convert.ToString(found), value, StringComparison.OrdinalIgnoreCase);
            };
        }
    }

    /// <summary>
    /// A collection that several threads may use, counted from 1 as Outlook's collections are;
    /// enumerating it goes over a copy.
    /// </summary>
    public abstract class InMemoryCollection<T> : IEnumerable
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { lock (_items) { return _items.Count; } }
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }

        internal static T At(T[] pItems, object pIndex)
        {
            int index = Convert.ToInt32(pIndex);
            if (index < 1 || index > pItems.Length)
            {
                throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
            }

            return pItems[index - 1];
        }

        internal T At(object pIndex)
        {
            return At(ToArray(), pIndex);
        }

        internal T[] ToArray()
        {
            lock (_items) { return _items.ToArray(); }
        }

        internal void Append(T pItem)
        {
            lock (_items) { _items.Add(pItem); }
        }

        internal bool Remove(T pItem)
        {
            lock (_items) { return _items.Remove(pItem); }
        }

        internal void RemoveAll(Predicate<T> pMatch)
        {
            lock (_items) { _items.RemoveAll(pMatch); }
        }
    }
}
