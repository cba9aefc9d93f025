using System;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn.GUI
{
    /// <summary>
    /// Turns an image into the OLE picture a ribbon getImage callback returns. AxHost is derived
    /// from only to reach its protected converter.
    /// </summary>
    internal sealed class Icon : AxHost
    {
        private Icon() : base(null)
        {
        }

        /// <summary>
        /// Where the runtime has no OLE pictures (Mono), the image is handed back in a managed
        /// picture instead.
        /// </summary>
        public static stdole.IPictureDisp Convert(Image pImage)
        {
            try
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(pImage);
            }
            catch (NotImplementedException)
            {
                return new ManagedPicture(pImage);
            }
        }

        /// <summary>
        /// Holds the image itself; it has no GDI handle, so Handle is 0.
        /// </summary>
        internal sealed class ManagedPicture : stdole.IPictureDisp
        {
            public Image Image { get; private set; }

            public int Handle => 0;

            public ManagedPicture(Image pImage)
            {
                Image = pImage;
            }
        }
    }
}
