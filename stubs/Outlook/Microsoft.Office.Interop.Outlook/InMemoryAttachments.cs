// Outlook host stand-in, not Outlook: a mail's attachments, each backed by its own copy of the
// file it was added from (under InMemoryApplication.AttachmentFolder). Adding one raises the mail's
// BeforeAttachmentAdd, which may cancel it, and then AttachmentAdd. Collections are 1-based.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class InMemoryAttachment : Attachment
    {
        private const string PR_ATTACHMENT_HIDDEN = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";

        /// <summary>Extensions whose attachments Outlook does not let the user open.</summary>
        private static readonly HashSet<string> BLOCKED_EXTENSIONS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".ade", ".adp", ".app", ".bas", ".bat", ".chm", ".cmd", ".com", ".cpl", ".crt", ".exe", ".hlp", ".hta", ".inf",
            ".ins", ".isp", ".jar", ".js", ".jse", ".lnk", ".mdb", ".mde", ".msc", ".msi", ".msp", ".mst", ".pcd", ".pif",
            ".ps1", ".reg", ".scr", ".sct", ".shb", ".shs", ".url", ".vb", ".vbe", ".vbs", ".wsc", ".wsf", ".wsh"
        };

        internal InMemoryAttachment(InMemoryMailItem pParent, string pFilePath, string pDisplayName, OlAttachmentType pType)
        {
            Parent = pParent;
            FilePath = pFilePath;
            DisplayName = pDisplayName;
            Type = pType;
            PropertyAccessor = new InMemoryPropertyAccessor();
            PropertyAccessor.SetProperty(PR_ATTACHMENT_HIDDEN, false);
        }

        public string DisplayName { get; private set; }
        public OlAttachmentType Type { get; private set; }

        /// <summary>The mail the attachment belongs to.</summary>
        public InMemoryMailItem Parent { get; private set; }
        object Attachment.Parent { get { return Parent; } }

        public InMemoryPropertyAccessor PropertyAccessor { get; private set; }
        PropertyAccessor Attachment.PropertyAccessor { get { return PropertyAccessor; } }

        /// <summary>The attachment's own copy of the file.</summary>
        public string FilePath { get; private set; }

        public OlAttachmentBlockLevel BlockLevel
        {
            get
            {
                return BLOCKED_EXTENSIONS.Contains(Path.GetExtension(DisplayName))
                    ? OlAttachmentBlockLevel.olAttachmentBlockLevelOpen : OlAttachmentBlockLevel.olAttachmentBlockLevelNone;
            }
        }

        public void SaveAsFile(string pPath)
        {
            File.Copy(FilePath, pPath, true);
        }

        public void Delete()
        {
            Parent.Attachments.Delete(this);
        }
    }

    public class InMemoryAttachments : InMemoryCollection<InMemoryAttachment>, Attachments
    {
        private readonly InMemoryMailItem _mailItem;

        internal InMemoryAttachments(InMemoryMailItem pMailItem)
        {
            _mailItem = pMailItem;
        }

        public Attachment this[object pIndex]
        {
            get { return At(pIndex); }
        }

        internal long TotalSize
        {
            get
            {
                long size = 0;
                foreach (InMemoryAttachment attachment in this)
                {
                    size += new FileInfo(attachment.FilePath).Length;
                }

                return size;
            }
        }

        /// <summary>
        /// Copies the file at pSource; the display name is the file's name unless one is given.
        /// Throws when a BeforeAttachmentAdd handler cancels.
        /// </summary>
        public Attachment Add(object pSource, object pType = null, object pPosition = null, object pDisplayName = null)
        {
            string source = (string)pSource;
            string copy = Path.Combine(((InMemoryApplication)_mailItem.Application).AttachmentFolder, Guid.NewGuid().ToString("N"));
            File.Copy(source, copy);
            var attachment = new InMemoryAttachment(_mailItem, copy, pDisplayName as string ?? Path.GetFileName(source),
                pType is OlAttachmentType || pType is int ? (OlAttachmentType)Convert.ToInt32(pType) : OlAttachmentType.olByValue);

            if (_mailItem.RaiseBeforeAttachmentAdd(attachment))
            {
                File.Delete(copy);
                throw new COMException("The operation was cancelled.", unchecked((int)0x80004004));
            }

            Append(attachment);
            _mailItem.RaiseAttachmentAdd(attachment);
            return attachment;
        }

        /// <summary>Removes the attachment and deletes its copy of the file.</summary>
        public void Remove(int pIndex)
        {
            Delete(At(pIndex));
        }

        internal void Delete(InMemoryAttachment pAttachment)
        {
            if (Remove(pAttachment))
            {
                File.Delete(pAttachment.FilePath);
            }
        }

        /// <summary>Gives pTarget's mail copies of these attachments' files, without raising events.</summary>
        internal void CopyTo(InMemoryAttachments pTarget)
        {
            foreach (InMemoryAttachment attachment in this)
            {
                string copy = Path.Combine(Path.GetDirectoryName(attachment.FilePath), Guid.NewGuid().ToString("N"));
                File.Copy(attachment.FilePath, copy);
                var target = new InMemoryAttachment(pTarget._mailItem, copy, attachment.DisplayName, attachment.Type);
                target.PropertyAccessor.CopyFrom(attachment.PropertyAccessor);
                pTarget.Append(target);
            }
        }
    }
}
