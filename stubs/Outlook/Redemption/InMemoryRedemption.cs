// Outlook host stand-in, not Redemption: a session that logs on with the Outlook session's
// MAPIOBJECT and opens the in-memory store's mails, with read views of their attachments.
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class InMemoryRDOSession : RDOSession
    {
        private InMemoryMapiSession _mapiSession;

        public object MAPIOBJECT
        {
            get { return _mapiSession; }
            // Only the in-memory host's MAPI session is accepted here, and any other object throws
            // InvalidCastException, whereas Redemption takes the MAPIOBJECT of Outlook's own
            // session.
            set { _mapiSession = (InMemoryMapiSession)value; }
        }

        public RDOMail GetMessageFromID(string pEntryIDMessage, object pEntryIDStore = null, object pFlags = null)
        {
            if (_mapiSession == null)
            {
                throw new COMException("The session is not logged on.", unchecked((int)0x80040605));
            }

            return new InMemoryRDOMail((InMemoryMailItem)_mapiSession.NameSpace.GetItemFromID(pEntryIDMessage, pEntryIDStore));
        }
    }

    public class InMemoryRDOMail : RDOMail
    {
        internal InMemoryRDOMail(InMemoryMailItem pMailItem)
        {
            Attachments = new InMemoryRDOAttachments(pMailItem.Attachments);
        }

        public RDOAttachments Attachments { get; private set; }
    }

    public class InMemoryRDOAttachments : RDOAttachments
    {
        private readonly InMemoryAttachments _attachments;

        internal InMemoryRDOAttachments(InMemoryAttachments pAttachments)
        {
            _attachments = pAttachments;
        }

        public int Count { get { return _attachments.Count; } }

        public RDOAttachment this[object pIndex]
        {
            get { return new InMemoryRDOAttachment((InMemoryAttachment)_attachments[pIndex]); }
        }
    }

    public class InMemoryRDOAttachment : RDOAttachment
    {
        private readonly InMemoryAttachment _attachment;

        internal InMemoryRDOAttachment(InMemoryAttachment pAttachment)
        {
            _attachment = pAttachment;
        }

        public string DisplayName { get { return _attachment.DisplayName; } }
        public rdoAttachmentType Type { get { return (rdoAttachmentType)(int)_attachment.Type; } }

        /// <summary>A property by tag, or null when the attachment lacks it.</summary>
        public object this[object pPropTag] { get { return _attachment.PropertyAccessor.Find(pPropTag); } }

        public void SaveAsFile(string pPath)
        {
            _attachment.SaveAsFile(pPath);
        }
    }
}
