/*
 * Decides whether an Outlook attachment counts as embedded, judged by its type and three MAPI
 * attachment properties read through PropertyAccessor. The rules are tried in order: a by-value
 * attachment with the hidden flag true, then any OLE attachment, then a non-empty content ID or
 * content location. Any exception during the check is logged, and the attachment is reported as
 * not embedded.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Log;
using System;

namespace OutlookAddIn.Entity
{
    public class EmbeddedAttachments : IEmbeddedAttachments
    {
        /// <summary>
        /// MAPI property tags are addressed through this proptag schema prefix. The last four hex
        /// digits of each tag give the property type.
        /// </summary>
        private const string SCHEMA_PREFIX = "http://schemas.microsoft.com/mapi/proptag/";
        private const string PR_ATTACH_CONTENT_LOCATION = SCHEMA_PREFIX + "0x3713001E";
        private const string PR_ATTACHMENT_HIDDEN = SCHEMA_PREFIX + "0x7FFE000B";
        private const string PR_ATTACH_CONTENT_ID = SCHEMA_PREFIX + "0x3712001E";

        public bool IsEmbedded(object pAttachment)
        {
            var isEmbedded = false;

            try
            {
                // A value that is not an Outlook Attachment casts to null. The property access
                // then throws, and the catch below returns false.
                var attachment = pAttachment as Attachment;

                var attachmentPropertyAccessor = attachment.PropertyAccessor;
                // GetProperty throws when a property is absent, so an absent property is read as null
                // and the later checks still apply.
                var pr_attach_content_id = GetPropertyOrNull(attachmentPropertyAccessor, PR_ATTACH_CONTENT_ID) as string;
                var pr_attach_content_location = GetPropertyOrNull(attachmentPropertyAccessor, PR_ATTACH_CONTENT_LOCATION) as string;
                var pr_attachment_hidden = GetPropertyOrNull(attachmentPropertyAccessor, PR_ATTACHMENT_HIDDEN) as bool?;

                // The hidden flag counts only when it is present and true. An absent flag reads as
                // null and falls through to the later rules.
                if (attachment.Type == OlAttachmentType.olByValue &&
                    pr_attachment_hidden != null && (bool)pr_attachment_hidden)
                {
                    isEmbedded = true;
                }
                else if (attachment.Type == OlAttachmentType.olOLE)
                {
                    isEmbedded = true;
                }
                else if (!string.IsNullOrEmpty(pr_attach_content_id) || !string.IsNullOrEmpty(pr_attach_content_location))
                {
                    isEmbedded = true;
                }

                Logger.Log.Info(string.Format("IsEmbedded returning {0} for attachment {1}", isEmbedded.ToString(), attachment.DisplayName));
            }
            catch (System.Exception ex)
            {
                Logger.Log.Error(ex.Message);
            }

            return isEmbedded;
        }

        /// <summary>
        /// Any exception from GetProperty, not only an absent property, yields null.
        /// </summary>
        private static object GetPropertyOrNull(Microsoft.Office.Interop.Outlook.PropertyAccessor accessor, string schemaName)
        {
            try
            {
                return accessor.GetProperty(schemaName);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
