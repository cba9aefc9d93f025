/*
 * Decides whether a Redemption attachment counts as embedded, using its type and three MAPI
 * properties read by integer tag through the attachment indexer. The rules are checked in order: a
 * by-value attachment with the hidden flag true, any OLE attachment, or a content ID or content
 * location that is present. Any exception is logged and the result is false.
 */
using OutlookAddIn.Log;
using Redemption;
using System;

namespace OutlookAddIn.Entity
{
    public class EmbeddedAttachmentsRd : IEmbeddedAttachments
    {
        private const int PR_ATTACH_CONTENT_LOCATION = 0x3713001E;
        private const int PR_ATTACHMENT_HIDDEN = 0x7FFE000B;
        private const int PR_ATTACH_CONTENT_ID = 0x3712001E;

        public bool IsEmbedded(object pAttachment)
        {
            var isEmbedded = false;

            try
            {
                // A value that is not an RDOAttachment becomes null here, so the next read throws
                // and the method returns false.
                var attachment = pAttachment as RDOAttachment;

                var pr_attach_content_id = attachment[PR_ATTACH_CONTENT_ID] as string;
                var pr_attach_content_location = attachment[PR_ATTACH_CONTENT_LOCATION] as string;
                var pr_attachment_hidden = attachment[PR_ATTACHMENT_HIDDEN] as bool?;

                if (attachment.Type == rdoAttachmentType.olByValue &&
                    pr_attachment_hidden != null && (bool)pr_attachment_hidden)
                {
                    isEmbedded = true;
                }
                else if (attachment.Type == rdoAttachmentType.olOLE)
                {
                    isEmbedded = true;
                }
                else if (pr_attach_content_id != null || pr_attach_content_location != null)
                {
                    isEmbedded = true;
                }

                Logger.Log.Info(string.Format("IsEmbedded returning {0} for attachment {1}", isEmbedded.ToString(), attachment.DisplayName));
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex.Message);
            }

            return isEmbedded;
        }
    }
}
