/*
 * Tests whether an attachment, passed as a plain object, is embedded.
 */
namespace OutlookAddIn.Entity
{
    using System;

    public interface IEmbeddedAttachments
    {
        Boolean IsEmbedded(Object pAttachment);
    }
}
