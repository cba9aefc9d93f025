/*
 * Holds the capabilities parsed from an OPTIONS reply. handleOPTIONS sets TimeToLive to -1 when
 * the server sends no TTL, while a fresh object starts at 0 with an empty X-Include.
 */
namespace TELSALIA.ICAP.Client.Impl
{
    internal class ICAPResponseOnOPTIONS : IICAPResponseOnOPTIONS
    {
        public bool PreviewEnabled
        {
            get;
            set;
        }

        public int PreviewSizeInBytes
        {
            get;
            set;
        }

        public int TimeToLive
        {
            get;
            set;
        }

        public string XIncludeHeaders
        {
            get;
            set;
        }

        public ICAPResponseOnOPTIONS()
        {
            TimeToLive = 0;
            XIncludeHeaders = "";
        }
    }
}
