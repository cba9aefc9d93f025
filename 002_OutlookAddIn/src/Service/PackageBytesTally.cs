/*
 * Tracks upload progress as bytes transferred out of total bytes, guarding both values with a
 * shared lock so they can be read and written from more than one thread.
 */
namespace OutlookAddIn.Service
{
    public sealed class PackageBytesTally
    {
        private readonly object _padlock = new object();

        private decimal _bytesTransferred;
        private decimal _totalBytes;

        /// <summary>
        /// Each getter and setter takes the lock separately, so reading both values is two steps
        /// and another thread may change one of them in between.
        /// </summary>
        public decimal BytesTransferred {
            get 
            {
                lock (_padlock)
                {
                    return _bytesTransferred;
                }
            }

            set 
            {
                lock (_padlock)
                {
                    _bytesTransferred = value;
                }
            }
        }

        public decimal TotalBytes 
        {
            get 
            {
                lock (_padlock)
                {
                    return _totalBytes;
                }
            }

            set 
            {
                lock (_padlock)
                {
                    _totalBytes = value;
                }
            }
        }

        /// <summary>
        /// Both values start at zero; Reset returns them to zero through the locked setters.
        /// </summary>
        private void Initialize()
        {
            BytesTransferred = decimal.Zero;
            TotalBytes = decimal.Zero;
        }

        public void Reset()
        {
            Initialize();
        }
    }
}
