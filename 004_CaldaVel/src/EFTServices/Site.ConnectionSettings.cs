using System;
using System.Diagnostics;

namespace CaldaVel.EFTServices
{
    public partial class Site
    {
        /// <summary>
        /// Sets State: Running while the server lists and loads the site, Stopped otherwise.
        /// </summary>
        public void LoadConnectionSettings()
        {
            Trace.TraceInformation("START-> LoadConnectionSettings from EFT Server");

            this.Connect();

            try
            {
                State = LoadInterface() ? SiteStatus.Running : SiteStatus.Stopped;
            }
            finally
            {
                this.Close();
            }

            Trace.TraceInformation("END-> LoadConnectionSettings from EFT Server");
        }
    }
}
