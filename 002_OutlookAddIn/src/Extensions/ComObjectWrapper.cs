using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OutlookAddIn.Extensions
{
    /// <summary>
    /// The purpose of this module is to aid in making sure that available COM objects are being released when we are done using them.
    /// </summary>
    public static class ComCleanupExtensions
    {
        /// <summary>
        /// A helper extension to make a COM object support being called in a using statement.
        /// This enables COM cleanup from being difficult to get right to very easy.
        /// </summary>
        /// <typeparam name="T">The type of the COM object being wrapped.</typeparam>
        /// <param name="pResource">The actual COM object to be wrapped.</param>
        /// <returns>An object that wraps a COM object and can therefore be called in a using statement.</returns>
        public static ComObjectWrapper<T> WithComCleanup<T>(this T pResource) where T : class
        {
            // The wrapper does not check for null. Disposing a null resource does nothing, because
            // ReleaseComObject skips null.
            return new ComObjectWrapper<T>(pResource);
        }

        /// <summary>
        /// Wraps a non-generic IEnumerable (such as Outlook's Items and Recipients collections) so it can be
        /// used in a standard LINQ query while also disposing enumerator COM objects correctly.
        /// </summary>
        /// <typeparam name="T">The type of enumerable that is being projected over.</typeparam>
        /// <param name="pComCollection">The non-generic enumerable (e.g. an Outlook collection).</param>
        /// <returns>A wrapped enumerable that will call the correct COM cleanup logic.</returns>
        public static IEnumerable<T> ComLinq<T>(this IEnumerable pComCollection) where T : class
        {
            // Both cleanup callbacks are ReleaseComObject, so anything handed to them that is not
            // a COM object is ignored.
            return new ComCleanupWrapper<T>(pComCollection, ReleaseComObject, ReleaseComObject);
        }

        /// <summary>
        /// Releases the given object if it is a COM object.
        /// 
        /// .NET manages all C# references automatically in a garbage collection step.
        /// However, COM objects held through runtime callable wrappers are not released deterministically,
        /// so they should be released explicitly when we are finished using them.
        /// </summary>
        /// <param name="pResource">The generic, non-COM object or resource we should attempt to release COM resources from.</param>
        public static void ReleaseComObject<T>(this T pResource) where T : class
        {
            if (pResource != null)
            {
                // Non-COM objects are ignored, so this can be called on any reference type.
                if (Marshal.IsComObject(pResource))
                {
                    // Decrements the runtime callable wrapper's reference count by one. Once it
                    // reaches zero, every .NET reference to that wrapper throws
                    // InvalidComObjectException on use.
                    Marshal.ReleaseComObject(pResource);
                    pResource = null;
                }
            }
        }
    }

    /// <summary>
    /// A simple wrapper class that makes a COM object disposeable, and therefore allows it to be
    /// used in a using statement.
    /// </summary>
    /// <typeparam name="T">The type of the COM object (which must be a class)</typeparam>
    public class ComObjectWrapper<T> : IDisposable where T : class
    {
        public T Resource { get; private set; }

        public ComObjectWrapper(T pResource)
        {
            Resource = pResource;
        }

        /// <summary>
        /// This is a core method that exists as part of the IDisposable interface.
        /// It will be called automatically when in a using statement at the end of the block.
        /// 
        /// It will release the COM object correctly.
        /// </summary>
        public void Dispose()
        {
            // Releases one reference. Resource is still set afterwards but should not be used.
            Resource.ReleaseComObject();
        }
    }
}
