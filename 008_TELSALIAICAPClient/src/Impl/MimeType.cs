namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// Content type of a file, guessed from its extension.
    /// </summary>
    internal static class MimeType
    {
        /// <summary>
        /// Returns the MIME type for the extension of fileName, or application/octet-stream when
        /// the extension is unknown.
        /// </summary>
        internal static string GetMimeType(string fileName)
        {
            return HeyRed.Mime.MimeTypesMap.GetMimeType(fileName);
        }
    }
}
