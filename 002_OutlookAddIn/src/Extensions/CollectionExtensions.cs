using System;
using System.Collections.Generic;

namespace OutlookAddIn.Extensions
{
    /// <summary>
    /// Helpers for generic and string sequences. Each method copies its input into a List first.
    /// </summary>
    static class CollectionExtensions
    {
        #region Custom Extension Functions

        /// <summary>
        /// Determines whether this string collection contains the specified string  (case insensitive).
        /// </summary>
        /// <param name="pArray">The input string array.</param>
        /// <param name="pVal">The input string to compare with.</param>
        /// <returns>
        ///   <c>true</c> if the collection contains the string; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsCaseInsensitive(this IEnumerable<string> pArray, string pVal)
        {
            List<string> lstarray = new List<string>(pArray);
            // Uses ToLower in the current culture. A null element or a null pVal throws.
            return lstarray.FindAll(delegate(string s) { return s.ToLower() == pVal.ToLower(); }).Count > 0;
        }

        /// <summary>
        /// Check if any element in a collection matches a predicate.
        /// </summary>
        /// <param name="pFoundItem">The first item in the list that satisfies the predicate; left unchanged if nothing matches.</param>
        public static bool Contains<T>(this IEnumerable<T> pArray, Predicate<T> pPredicate, ref T pFoundItem)
        {
            List<T> lstItems = new List<T>(pArray);
            // The predicate runs on every element, even after the first match.
            lstItems = lstItems.FindAll(pPredicate);
            if (lstItems.Count > 0)
                pFoundItem = lstItems[0];

            return lstItems.Count > 0;
        }

        /// <summary>
        /// Compares this IEnumerable to another regardless of order, i.e. 2 collections are equal if all elements are equal after sorting.
        /// They must have the same number of elements
        /// </summary>
        public static bool Matches<T>(this IEnumerable<T> pArray1, IEnumerable<T> pArray2)
        {
            // if one of the arrays is null, return false
            if ((pArray1 == null && pArray2 != null) || (pArray1 != null && pArray2 == null))
                return false;

            // Reaching here with both inputs null falls through to true.
            if (pArray1 != null && pArray2 != null)
            {
                List<T> lstArray1 = new List<T>(pArray1);
                List<T> lstArray2 = new List<T>(pArray2);

                // if the size of the arrays doesn't match, return false
                if (lstArray1.Count != lstArray2.Count)
                    return false;

                // Sort the arrays before comparing
                lstArray1.Sort();
                // Sorting uses the default comparer, so T must be comparable or Sort throws. For
                // example, {2,1,2} matches {1,2,2} but not {1,1,2}.
                lstArray2.Sort();

                for (int i = 0; i < lstArray1.Count; i++)
                {
                    if (!lstArray1[i].Equals(lstArray2[i]))
                        return false;
                }
            }

            return true;
        }
        #endregion
    }
}
