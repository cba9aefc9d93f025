using TELSALIA.ICAP.Client.Impl;
using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client
{
    /// <summary>
    /// This class is a factory of the ICAP Client API. 
    /// </summary>
    /// <example>
    /// Here is an example of how to use the factory class that constructs all entities in the API.
    /// <code>
    /// IFactory factory = new Factory(); // create the factory instance
    /// IICAPClient client = factory.CreateClient(); // create the client
    /// IICAPSettings settings = factory.CreateSettings(); // create the settings 
    /// settings.Server = "icap.example.com"; // set the settings
    /// settings.Port = 1344;
    /// settings.Method = "REQMOD";
    /// IICAPResponse scanResults = client.CheckFile(@"c:\myfile.txt", settings); // send the request
    /// </code>
    /// </example>
    [ComVisible(true)]
    public class Factory: IFactory
    {
        /// <summary>
        /// Creates ICAP Client
        /// </summary>
        /// <returns>ICAP Client</returns>
        public IICAPClient CreateClient()
        {
            // Each call returns a new client with no stream override, so every check opens its own
            // TCP connection to settings.Server and settings.Port.
            return new ICAPClient();
        }

        /// <summary>
        /// Creates ICAP Client (test constructor)
        /// </summary>
        /// <param name="socketStreamPair">mock of socket stream</param>
        /// <returns>ICAP Client</returns>
        [ComVisible(false)]
        internal IICAPClient CreateClient(IStreamPair socketStreamPair)
        {
            // The supplied stream pair replaces the network connection for every call made through
            // this client, so requests are written to it and responses read from it without a
            // socket being opened.
            return new ICAPClient(socketStreamPair);
        }

        /// <summary>
        /// Creates ICAP Settings container
        /// </summary>
        /// <returns>ICAP Settings</returns>
        public IICAPSettings CreateSettings()
        {
            // The new settings object starts with the defaults set in the ICAPSettings
            // constructor; callers overwrite only what they need.
            return new ICAPSettings();
        }
    }
}
