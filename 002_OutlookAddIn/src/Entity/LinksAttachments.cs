/*
 * Builds a links attachment for a package and attaches it to the mail. The package's links
 * template is filled through ReplaceTemplateVariables, written as UTF-8 to Package_{ID}.html in
 * the package folder, and added to the mail by value. IsLinksAttachment recognizes such file
 * names, so the attachment code can skip the links file when saving attachments. SetAttachments
 * must be called before Attach, because Attach reaches the mail through that back-reference.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace OutlookAddIn.Entity
{
    public class LinksAttachments : ILinksAttachments
    {
        /// <summary>
        /// The {0} placeholder holds the package ID when naming the file, or a regex fragment when
        /// matching names.
        /// </summary>
        private const string LINKS_ATTACHMENT_PATTERN = "Package_{0}.html";

        private readonly IServerPolicy _serverPolicy;
        private IAttachments _attachments;

        private readonly object _missing = Type.Missing;

        public LinksAttachments(IServerPolicy pServerPolicy)
        {
            _serverPolicy = pServerPolicy;
        }

        public void SetAttachments(IAttachments pAttachments)
        {
            _attachments = pAttachments;
        }

        /// <summary>
        /// Nothing is attached when the package has no files. Template filling happens outside the
        /// try block, but failures while writing or attaching are logged and not rethrown.
        /// </summary>
        public void Attach(IPackage pPackage, string pEmailAddress, bool pSentItem)
        {
            var templatedLinks = string.Empty;
            var persistedPath = string.Empty;
            if (pPackage.Files != null && pPackage.Files.Length != 0)
            {
                templatedLinks = _attachments.Email.Body.ReplaceTemplateVariables(pPackage, pPackage.LinksAttachmentTemplate, pEmailAddress, pSentItem, true);
                try
                {
                    Persist(pPackage, templatedLinks, out persistedPath);

                    using (var attachments = _attachments.Email.MailItem.Attachments.WithComCleanup())
                    {
                        // The Attachment object returned by Add is not needed, so its wrapper is
                        // disposed at once.
                        using (attachments.Resource.Add(persistedPath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup())
                        {
                            // Do nothing special with the attachment
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Log.Error("Attaching links attachment", e);
                }
            }
        }

        public bool IsLinksAttachment(string pFileName)
        {
            // The placeholder becomes ".{40}", so a name matches when it contains "Package_", then
            // exactly 40 characters, then ".html". IsMatch is unanchored, so the match may sit
            // anywhere in the name.
            var pattern = new Regex(string.Format(LINKS_ATTACHMENT_PATTERN, ".{40}"));
            return pattern.IsMatch(pFileName);
        }

        /// <summary>
        /// pPath is set before the existence check, so the path is returned even when the package
        /// folder does not exist and nothing is written.
        /// </summary>
        private void Persist(IPackage pPackage, string pAttachmentContents, out string pPath)
        {
            var packageFolder = pPackage.GetFolder();
            var fileName = GetName(pPackage);
            var encoding = new UTF8Encoding();
            pPath = Path.Combine(packageFolder.FullName, fileName);

            if (packageFolder.Exists)
            {
                using (var outputFileStream = File.Create(pPath))
                {
                    // The bytes are written directly, so no UTF-8 byte order mark is emitted.
                    outputFileStream.Write(encoding.GetBytes(pAttachmentContents), 0, encoding.GetByteCount(pAttachmentContents));
                }
            }
        }

        private string GetName(IPackage pPackage)
        {
            return string.Format(LINKS_ATTACHMENT_PATTERN, pPackage.ID);
        }
    }
}
