// Outlook host stand-in, not Outlook: the host's windows. The explorer window shows the add-in's
// explorer ribbon as buttons, the folders' mails and the add-in's visible task panes; the compose
// window edits a mail (to, cc, subject, body, attachments), shows the compose ribbon and sends. An
// inline response (a reply written in the explorer's reading pane) is edited in the same window,
// with the explorer's Compose Tools controls.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;

namespace OutlookHost
{
    public class ExplorerForm : Form
    {
        private readonly Host _host;
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly TextBox _folders = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        private readonly Timer _refresh = new Timer { Interval = 1000 };

        public ExplorerForm(Host pHost)
        {
            _host = pHost;
            Text = _host.Application.Explorer.Caption;
            Width = 1000;
            Height = 700;
            Controls.Add(_folders);
            Controls.Add(_ribbon);
            _host.TaskPanes.PaneAdded += pane => pane.VisibleChanged += (s, e) => ShowPane(pane);
            // Every inspector gets a window: new mails, and drafts the add-in opens again.
            _host.Application.Inspectors.NewInspector += inspector => BeginInvoke((MethodInvoker)(() =>
                new ComposeForm(_host, (InMemoryMailItem)((InMemoryInspector)inspector).CurrentItem).Show(this)));
            _refresh.Tick += (s, e) => ShowFolders();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _host.Start();
            _host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidated += id => BeginInvoke((MethodInvoker)ShowRibbon);
            ShowRibbon();
            _refresh.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _refresh.Stop();
            _host.Shutdown();
            base.OnFormClosed(e);
        }

        private void ShowRibbon()
        {
            RibbonButton.DisposeAll(_ribbon);
            var newMail = new Button { Text = "New Email", AutoSize = true };
            newMail.Click += (s, e) => _host.Compose(null, null, null);
            var inline = new Button { Text = "Reply Inline", AutoSize = true, Enabled = _host.Application.Explorer.ActiveInlineResponse == null };
            inline.Click += (s, e) => ReplyInline();
            _ribbon.Controls.AddRange(new Control[] { newMail, inline });
            // A group whose getVisible says false is hidden with its controls.
            foreach (XElement control in _host.Controls(Host.EXPLORER_RIBBON_ID).Where(c => !Host.InComposeTools(c) && _host.Get(c.Parent, "getVisible", _host.Application.Explorer) as bool? != false))
            {
                _ribbon.Controls.Add(RibbonButton.Create(_host, control, _host.Application.Explorer, ShowRibbon));
            }
        }

        /// <summary>A new mail in the reading pane: Explorer.InlineResponse.</summary>
        private void ReplyInline()
        {
            InMemoryExplorer explorer = _host.Application.Explorer;
            InMemoryMailItem mail = _host.Application.CreateMailItem();
            explorer.OpenInlineResponse(mail);
            var form = new ComposeForm(_host, mail, explorer);
            form.FormClosed += (s, e) => ShowRibbon();
            form.Show(this);
            ShowRibbon();
        }

        private void ShowPane(InMemoryCustomTaskPane pPane)
        {
            pPane.Control.Dock = DockStyle.Right;
            pPane.Control.Width = pPane.Width;
            if (pPane.Visible && !Controls.Contains(pPane.Control))
            {
                Controls.Add(pPane.Control);
            }
            else if (!pPane.Visible)
            {
                Controls.Remove(pPane.Control);
            }
        }

        private void ShowFolders()
        {
            var text = new StringBuilder();
            foreach (InMemoryFolder folder in _host.Application.DefaultAccount.DeliveryStore.Folders)
            {
                text.AppendFormat("{0} ({1})\r\n", folder.Name, folder.Items.Count);
                foreach (InMemoryMailItem mail in folder.Items)
                {
                    text.AppendFormat("    To: {0}  Cc: {1}  Subject: {2}  Attachments: {3}\r\n", mail.To, mail.CC, mail.Subject,
                        string.Join(", ", mail.Attachments.Cast<InMemoryAttachment>().Select(a => a.DisplayName)));
                }
            }

            if (_folders.Text != text.ToString())
            {
                _folders.Text = text.ToString();
            }
        }
    }

    public class ComposeForm : Form
    {
        private readonly Host _host;
        private readonly InMemoryMailItem _mail;
        private readonly InMemoryInspector _inspector;
        private readonly InMemoryExplorer _inline;
        private readonly object _context;
        private readonly TextBox _to = new TextBox { Width = 600 };
        private readonly TextBox _cc = new TextBox { Width = 600 };
        private readonly TextBox _subject = new TextBox { Width = 600 };
        private readonly TextBox _body = new TextBox { Width = 600, Height = 200, Multiline = true };
        private readonly ListBox _attachments = new ListBox { Width = 600, Height = 80 };
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Width = 900, AutoSize = true };

        /// <param name="pInline">The explorer when the mail is its inline response, else null (the mail's inspector).</param>
        public ComposeForm(Host pHost, InMemoryMailItem pMail, InMemoryExplorer pInline = null)
        {
            _host = pHost;
            _mail = pMail;
            _inspector = pMail.Inspector;
            _inline = pInline;
            _context = (object)_inline ?? _inspector;
            Text = _inline == null ? _inspector.Caption : "Inline response - " + _inline.Caption;
            Width = 920;
            Height = 620;
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            var send = new Button { Text = "Send", AutoSize = true };
            send.Click += (s, e) => Send();
            layout.Controls.AddRange(new Control[] { _ribbon, send, new Label { Text = "To" }, _to, new Label { Text = "Cc" }, _cc,
                new Label { Text = "Subject" }, _subject, _body, new Label { Text = "Attachments" }, _attachments });
            Controls.Add(layout);
            _to.Text = pMail.To;
            _cc.Text = pMail.CC;
            _subject.Text = pMail.Subject;
            _body.Text = pMail.Body;
            Act(ShowRibbon);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (_inline == null && IsOpen)
            {
                _inspector.ActivateWindow();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A window the user closes raises the mail's Close, which may cancel it; an inline
            // response closes (InlineResponseClose).
            if (_inline != null && IsOpen)
            {
                _inline.CloseInlineResponse();
            }

            e.Cancel = _inline == null && IsOpen && !_inspector.CloseWindow();
            base.OnFormClosing(e);
        }

        /// <summary>The mail is still in this window (a send closes it).</summary>
        private bool IsOpen
        {
            get { return _inline == null ? _mail.Inspector == _inspector : _inline.ActiveInlineResponse == _mail; }
        }

        /// <summary>Outlook's Attach File first, then the add-in's compose ribbon.</summary>
        private void ShowRibbon()
        {
            RibbonButton.DisposeAll(_ribbon);
            var attach = new Button { Text = "Attach File (Outlook)", AutoSize = true };
            attach.Click += (s, e) => Act(() => _host.AttachFileCommand(_context, ChooseFiles));
            _ribbon.Controls.Add(attach);
            var controls = _inline == null ? _host.Controls(Host.COMPOSE_RIBBON_ID) : _host.Controls(Host.EXPLORER_RIBBON_ID).Where(Host.InComposeTools);
            foreach (XElement control in controls)
            {
                _ribbon.Controls.Add(RibbonButton.Create(_host, control, _context, () => Act(ShowRibbon)));
            }
        }

        private static string[] ChooseFiles()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames : null;
            }
        }

        /// <summary>The fields go into the mail before anything reads it, and the window shows what it holds after.</summary>
        private void Act(Action pAction)
        {
            _mail.To = _to.Text;
            _mail.CC = _cc.Text;
            _mail.Subject = _subject.Text;
            _mail.Body = _body.Text;
            pAction();
            _attachments.Items.Clear();
            _attachments.Items.AddRange(_mail.Attachments.Cast<InMemoryAttachment>().Select(a => (object)a.DisplayName).ToArray());
        }

        private void Send()
        {
            try
            {
                Act(_mail.Send);
                if (!IsOpen)
                {
                    Close();
                }
            }
            catch (COMException e)
            {
                MessageBox.Show(this, e.Message, "Outlook host");
            }
        }
    }

    /// <summary>
    /// A ribbon control as a button; toggle buttons and check boxes show their pressed state, a
    /// menu's items its label, its enabled state too. A control the add-in hides is not shown.
    /// </summary>
    internal static class RibbonButton
    {
        public static Button Create(Host pHost, XElement pControl, object pContext, Action pAfterClick)
        {
            string label = pHost.Get(pControl, "getLabel", pContext) as string ?? (string)pControl.Attribute("id");
            if (pControl.Name.LocalName != "button")
            {
                label = (pHost.Get(pControl, "getPressed", pContext) as bool? == true ? "[x] " : "[ ] ") + label;
            }

            XElement menu = pControl.Parent.Name.LocalName == "menu" ? pControl.Parent : null;
            if (menu != null)
            {
                label = pHost.Get(menu, "getLabel", pContext) + ": " + label;
            }

            var button = new Button
            {
                Text = label,
                AutoSize = true,
                Enabled = (pHost.Get(pControl, "getEnabled", pContext) as bool? ?? true) && (menu == null || (pHost.Get(menu, "getEnabled", pContext) as bool? ?? true)),
                Visible = pHost.Get(pControl, "getVisible", pContext) as bool? ?? true
            };
            button.Click += (s, e) =>
            {
                pHost.Click(pControl, pContext);
                pAfterClick();
            };
            return button;
        }

        /// <summary>The buttons of the last refresh go with their handles (Clear would only remove them).</summary>
        public static void DisposeAll(Control pRibbon)
        {
            while (pRibbon.Controls.Count > 0)
            {
                pRibbon.Controls[0].Dispose();
            }
        }
    }
}
