// Outlook host stand-in, not Outlook: an in-memory mail item and the property bag behind its
// PropertyAccessor. The first Save puts a new mail into its folder (Drafts) and gives it an
// EntryID. Send resolves the recipients, raises Application.ItemSend and, unless a handler cancels,
// closes the mail's inspector (or inline response) and moves the mail to its account's Outbox (ItemAdd); once the work
// in hand is done, the transport takes a mail that is due (no deferred delivery time, or one that
// has passed) on to Sent Items (ItemAdd), or deletes it when DeleteAfterSubmit is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class InMemoryMailItem : MailItem
    {
        /// <summary>Outlook's value for "no deferred delivery time".</summary>
        public static readonly DateTime NoDeferredDeliveryTime = new DateTime(4501, 1, 1);

        private readonly InMemoryApplication _application;
        private InMemoryFolder _folder;
        private bool _saved;
        private string _entryId;
        private string _body;
        private string _htmlBody;
        private OlBodyFormat _bodyFormat = OlBodyFormat.olFormatHTML;

        internal InMemoryMailItem(InMemoryApplication pApplication, InMemoryFolder pFolder)
        {
            _application = pApplication;
            _folder = pFolder;
            DeferredDeliveryTime = NoDeferredDeliveryTime;
            Permission = OlPermission.olUnrestricted;
            Recipients = new InMemoryRecipients(pApplication.Session);
            Attachments = new InMemoryAttachments(this);
            PropertyAccessor = new InMemoryPropertyAccessor();
        }

        public event ItemEvents_10_CloseEventHandler Close;
        public event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        public event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        public event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;

        public Application Application { get { return _application; } }
        public NameSpace Session { get { return _application.Session; } }

        /// <summary>The folder the mail is in, or for a new mail the folder Save puts it in.</summary>
        public object Parent { get { return _folder; } }

        /// <summary>Empty until the mail is saved; a move gives it a new one.</summary>
        public string EntryID { get { return _entryId ?? string.Empty; } }

        public InMemoryAttachments Attachments { get; private set; }
        Attachments _MailItem.Attachments { get { return Attachments; } }

        public InMemoryRecipients Recipients { get; private set; }
        Recipients _MailItem.Recipients { get { return Recipients; } }

        public InMemoryPropertyAccessor PropertyAccessor { get; private set; }
        PropertyAccessor _MailItem.PropertyAccessor { get { return PropertyAccessor; } }

        /// <summary>The open inspector showing the mail, or null.</summary>
        public InMemoryInspector Inspector { get; internal set; }

        public string Subject { get; set; }
        public DateTime DeferredDeliveryTime { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        public OlPermission Permission { get; set; }
        public string PermissionTemplateGuid { get; set; }
        public Account SendUsingAccount { get; set; }

        public string To
        {
            get { return Recipients.Names(OlMailRecipientType.olTo); }
            set { Recipients.SetNames(OlMailRecipientType.olTo, value); }
        }

        public string CC
        {
            get { return Recipients.Names(OlMailRecipientType.olCC); }
            set { Recipients.SetNames(OlMailRecipientType.olCC, value); }
        }

        public string BCC
        {
            get { return Recipients.Names(OlMailRecipientType.olBCC); }
            set { Recipients.SetNames(OlMailRecipientType.olBCC, value); }
        }

        /// <summary>The plain text; for an HTML mail, the text of its HTML.</summary>
        public string Body
        {
            get { return _body; }
            set
            {
                _body = value;
                _htmlBody = null;
            }
        }

        /// <summary>Setting it makes the mail HTML; reading a plain mail gives its text as HTML.</summary>
        public string HTMLBody
        {
            get { return _htmlBody ?? (_body == null ? null : "<html><body>" + WebUtility.HtmlEncode(_body).Replace("\r\n", "<br>\r\n") + "</body></html>"); }
            set
            {
                _htmlBody = value;
                _body = value == null ? null : WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(value, "<br\\s*/?>|</p>", "\r\n", RegexOptions.IgnoreCase), "<[^>]*>", string.Empty));
                _bodyFormat = OlBodyFormat.olFormatHTML;
            }
        }

        public OlBodyFormat BodyFormat
        {
            get { return _bodyFormat; }
            set
            {
                if (value == OlBodyFormat.olFormatPlain)
                {
                    _htmlBody = null;
                }

                _bodyFormat = value;
            }
        }

        /// <summary>Bytes of subject and bodies plus the attachments' files.</summary>
        public int Size
        {
            get
            {
                Encoding utf8 = Encoding.UTF8;
                return utf8.GetByteCount(Subject ?? string.Empty) + utf8.GetByteCount(_body ?? string.Empty)
                    + utf8.GetByteCount(_htmlBody ?? string.Empty) + (int)Attachments.TotalSize;
            }
        }

        public void Save()
        {
            if (!_saved)
            {
                _saved = true;
                _entryId = NewEntryId();
                _folder.Add(this);
            }
        }

        /// <summary>A saved copy in the same folder, with its own recipients and attachment files.</summary>
        public object Copy()
        {
            var copy = new InMemoryMailItem(_application, _folder)
            {
                Subject = Subject,
                _body = _body,
                _htmlBody = _htmlBody,
                _bodyFormat = _bodyFormat,
                DeferredDeliveryTime = DeferredDeliveryTime,
                DeleteAfterSubmit = DeleteAfterSubmit,
                Permission = Permission,
                PermissionTemplateGuid = PermissionTemplateGuid,
                SendUsingAccount = SendUsingAccount
            };
            copy.PropertyAccessor.CopyFrom(PropertyAccessor);
            Recipients.CopyTo(copy.Recipients);
            Attachments.CopyTo(copy.Attachments);
            copy.Save();
            return copy;
        }

        /// <summary>The same object, now saved in the destination folder under a new EntryID.</summary>
        public object Move(MAPIFolder pDestFldr)
        {
            if (_saved)
            {
                _folder.Remove(this);
            }

            _folder = (InMemoryFolder)pDestFldr;
            _saved = false;
            Save();
            return this;
        }

        /// <summary>Opens the mail in an inspector, or activates the one already open.</summary>
        public void Display(object pModal = null)
        {
            if (Inspector == null)
            {
                Inspector = new InMemoryInspector(_application, this);
                _application.Inspectors.Open(Inspector);
            }

            Inspector.ActivateWindow();
        }

        public void Send()
        {
            if (Recipients.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", unchecked((int)0x80004005));
            }

            foreach (InMemoryRecipient recipient in Recipients)
            {
                if (!recipient.Resolve())
                {
                    throw new COMException(string.Format("Outlook does not recognize one or more names (\"{0}\").", recipient.Name), unchecked((int)0x80004005));
                }
            }

            if (_application.RaiseItemSend(this))
            {
                return;
            }

            Inspector?.CloseWindow(true);
            if (_application.Explorer.ActiveInlineResponse == this)
            {
                _application.Explorer.CloseInlineResponse();
            }

            InMemoryStore store = (SendUsingAccount as InMemoryAccount)?.DeliveryStore ?? _folder.Store;
            if (_saved && _folder == store.Outbox)
            {
                Save();
            }
            else
            {
                Move(store.Outbox);
            }

            _application.Submit(this, store);
        }

        internal bool RaiseClose()
        {
            bool cancel = false;
            Close?.Invoke(ref cancel);
            return cancel;
        }

        internal bool RaiseBeforeAttachmentAdd(Attachment pAttachment)
        {
            bool cancel = false;
            BeforeAttachmentAdd?.Invoke(pAttachment, ref cancel);
            return cancel;
        }

        internal void RaiseAttachmentAdd(Attachment pAttachment)
        {
            AttachmentAdd?.Invoke(pAttachment);
        }

        /// <summary>The transport's part: only a mail still waiting in the Outbox and due leaves it.</summary>
        internal void Deliver(InMemoryStore pStore)
        {
            bool due = DeferredDeliveryTime == NoDeferredDeliveryTime || DeferredDeliveryTime <= DateTime.Now;
            if (!_saved || _folder != pStore.Outbox || !due)
            {
                return;
            }

            if (DeleteAfterSubmit)
            {
                _folder.Remove(this);
                _saved = false;
            }
            else
            {
                Move(pStore.SentItems);
            }
        }

        internal static string NewEntryId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    /// <summary>
    /// The MAPI properties of a mail, attachment or recipient by schema name. A proptag schema
    /// ("http://schemas.microsoft.com/mapi/proptag/0x3712001E") and the same tag as a number name
    /// one property. Reading or deleting a property that is not there throws as Outlook does.
    /// </summary>
    public class InMemoryPropertyAccessor : PropertyAccessor
    {
        private const string PROPTAG_SCHEMA = "http://schemas.microsoft.com/mapi/proptag/0x";
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetProperty(string pSchemaName)
        {
            object value;
            if (!TryGetValue(pSchemaName, out value))
            {
                throw NotFound(pSchemaName);
            }

            return value;
        }

        public void SetProperty(string pSchemaName, object pValue)
        {
            lock (_values) { _values[Key(pSchemaName)] = pValue; }
        }

        public void DeleteProperty(string pSchemaName)
        {
            lock (_values)
            {
                if (!_values.Remove(Key(pSchemaName)))
                {
                    throw NotFound(pSchemaName);
                }
            }
        }

        internal bool TryGetValue(string pSchemaName, out object pValue)
        {
            lock (_values) { return _values.TryGetValue(Key(pSchemaName), out pValue); }
        }

        /// <summary>By tag, as Redemption's fields read them: null when absent.</summary>
        internal object Find(object pPropTag)
        {
            object value;
            string schemaName = pPropTag as string ?? PROPTAG_SCHEMA + Convert.ToInt32(pPropTag).ToString("X8");
            return TryGetValue(schemaName, out value) ? value : null;
        }

        internal void CopyFrom(InMemoryPropertyAccessor pSource)
        {
            lock (pSource._values)
            {
                foreach (KeyValuePair<string, object> pair in pSource._values)
                {
                    SetProperty(pair.Key, pair.Value);
                }
            }
        }

        private static string Key(string pSchemaName)
        {
            int tag;
            if (pSchemaName.StartsWith(PROPTAG_SCHEMA, StringComparison.OrdinalIgnoreCase)
                && int.TryParse(pSchemaName.Substring(PROPTAG_SCHEMA.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tag))
            {
                return PROPTAG_SCHEMA + tag.ToString("X8");
            }

            return pSchemaName;
        }

        private static COMException NotFound(string pSchemaName)
        {
            return new COMException(string.Format("The property \"{0}\" is unknown or cannot be found.", pSchemaName), unchecked((int)0x8004010F));
        }
    }
}
