using System;
using System.Collections;
using System.Collections.Generic;

namespace OutlookAddIn.Extensions
{
    /// <summary>
    /// Enumerates a non-generic COM collection as T. Each item is released when the enumeration
    /// moves past it or ends, and the collection's enumerator is released at the end, so a LINQ
    /// query over an Outlook collection leaves no references behind. Items that are not T are
    /// skipped.
    /// </summary>
    /// <typeparam name="T">The type of the items being projected.</typeparam>
    public class ComCleanupWrapper<T> : IEnumerable<T> where T : class
    {
        private readonly IEnumerable _comCollection;
        private readonly Action<T> _releaseItem;
        private readonly Action<IEnumerator> _releaseEnumerator;

        public ComCleanupWrapper(IEnumerable pComCollection, Action<T> pReleaseItem, Action<IEnumerator> pReleaseEnumerator)
        {
            _comCollection = pComCollection;
            _releaseItem = pReleaseItem;
            _releaseEnumerator = pReleaseEnumerator;
        }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerator enumerator = _comCollection.GetEnumerator();

            try
            {
                while (enumerator.MoveNext())
                {
                    T item = enumerator.Current as T;

                    if (item == null)
                    {
                        continue;
                    }

                    try
                    {
                        yield return item;
                    }
                    finally
                    {
                        _releaseItem(item);
                    }
                }
            }
            finally
            {
                _releaseEnumerator(enumerator);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
