using System.Windows.Forms;

namespace OutlookAddIn.GUI.Forms
{
    partial class MessageOptions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageOptions));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabOptions = new System.Windows.Forms.TabControl();
            this.tabPageSendOptions = new System.Windows.Forms.TabPage();
            this.chbManageEmbeddedAttachments = new System.Windows.Forms.CheckBox();
            this.tabPageOffline = new System.Windows.Forms.TabPage();
            this.rbWaitForServer = new System.Windows.Forms.RadioButton();
            this.rbSendWithOutlook = new System.Windows.Forms.RadioButton();
            this.rbPromptSender = new System.Windows.Forms.RadioButton();
            this.cmbNotifications = new System.Windows.Forms.ComboBox();
            this.lblNotifications = new System.Windows.Forms.Label();
            this.cmbAuthentication = new System.Windows.Forms.ComboBox();
            this.lblAuthentication = new System.Windows.Forms.Label();
            this.lblExpireFileLinks = new System.Windows.Forms.Label();
            this.cmbExpireFileLinks = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.tabOptions.SuspendLayout();
            this.tabPageSendOptions.SuspendLayout();
            this.tabPageOffline.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // tabOptions
            // 
            this.tabOptions.Controls.Add(this.tabPageSendOptions);
            this.tabOptions.Controls.Add(this.tabPageOffline);
            resources.ApplyResources(this.tabOptions, "tabOptions");
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.SelectedIndex = 0;
            // 
            // tabPageSendOptions
            // 
            this.tabPageSendOptions.Controls.Add(this.cmbNotifications);
            this.tabPageSendOptions.Controls.Add(this.lblNotifications);
            this.tabPageSendOptions.Controls.Add(this.cmbAuthentication);
            this.tabPageSendOptions.Controls.Add(this.lblAuthentication);
            this.tabPageSendOptions.Controls.Add(this.lblExpireFileLinks);
            this.tabPageSendOptions.Controls.Add(this.cmbExpireFileLinks);
            this.tabPageSendOptions.Controls.Add(this.chbManageEmbeddedAttachments);
            resources.ApplyResources(this.tabPageSendOptions, "tabPageSendOptions");
            this.tabPageSendOptions.Name = "tabPageSendOptions";
            this.tabPageSendOptions.UseVisualStyleBackColor = true;
            // 
            // chbManageEmbeddedAttachments
            // 
            resources.ApplyResources(this.chbManageEmbeddedAttachments, "chbManageEmbeddedAttachments");
            this.chbManageEmbeddedAttachments.Name = "chbManageEmbeddedAttachments";
            this.chbManageEmbeddedAttachments.UseVisualStyleBackColor = true;
            // 
            // tabPageOffline
            // 
            this.tabPageOffline.Controls.Add(this.rbWaitForServer);
            this.tabPageOffline.Controls.Add(this.rbSendWithOutlook);
            this.tabPageOffline.Controls.Add(this.rbPromptSender);
            resources.ApplyResources(this.tabPageOffline, "tabPageOffline");
            this.tabPageOffline.Name = "tabPageOffline";
            this.tabPageOffline.UseVisualStyleBackColor = true;
            // 
            // rbWaitForServer
            // 
            resources.ApplyResources(this.rbWaitForServer, "rbWaitForServer");
            this.rbWaitForServer.Checked = true;
            this.rbWaitForServer.Name = "rbWaitForServer";
            this.rbWaitForServer.TabStop = true;
            this.rbWaitForServer.UseVisualStyleBackColor = true;
            // 
            // rbSendWithOutlook
            // 
            resources.ApplyResources(this.rbSendWithOutlook, "rbSendWithOutlook");
            this.rbSendWithOutlook.Name = "rbSendWithOutlook";
            this.rbSendWithOutlook.UseVisualStyleBackColor = true;
            // 
            // rbPromptSender
            // 
            resources.ApplyResources(this.rbPromptSender, "rbPromptSender");
            this.rbPromptSender.Name = "rbPromptSender";
            this.rbPromptSender.UseVisualStyleBackColor = true;
            // 
            // cmbNotifications
            // 
            this.cmbNotifications.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNotifications.FormattingEnabled = true;
            resources.ApplyResources(this.cmbNotifications, "cmbNotifications");
            this.cmbNotifications.Name = "cmbNotifications";
            // 
            // lblNotifications
            // 
            resources.ApplyResources(this.lblNotifications, "lblNotifications");
            this.lblNotifications.Name = "lblNotifications";
            // 
            // cmbAuthentication
            // 
            this.cmbAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAuthentication.FormattingEnabled = true;
            resources.ApplyResources(this.cmbAuthentication, "cmbAuthentication");
            this.cmbAuthentication.Name = "cmbAuthentication";
            // 
            // lblAuthentication
            // 
            resources.ApplyResources(this.lblAuthentication, "lblAuthentication");
            this.lblAuthentication.Name = "lblAuthentication";
            // 
            // lblExpireFileLinks
            // 
            resources.ApplyResources(this.lblExpireFileLinks, "lblExpireFileLinks");
            this.lblExpireFileLinks.Name = "lblExpireFileLinks";
            // 
            // cmbExpireFileLinks
            // 
            this.cmbExpireFileLinks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExpireFileLinks.FormattingEnabled = true;
            resources.ApplyResources(this.cmbExpireFileLinks, "cmbExpireFileLinks");
            this.cmbExpireFileLinks.Name = "cmbExpireFileLinks";
            // 
            // MessageOptions
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoValidate = AutoValidate.EnableAllowFocusChange;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tabOptions);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::OutlookAddIn.Resources.GUI.Images.Product;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageOptions";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.MessageOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.tabOptions.ResumeLayout(false);
            this.tabPageSendOptions.ResumeLayout(false);
            this.tabPageSendOptions.PerformLayout();
            this.tabPageOffline.ResumeLayout(false);
            this.tabPageOffline.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Button btnOK;
        private Button btnCancel;
        private ErrorProvider errorProvider;
        private TabControl tabOptions;
        private TabPage tabPageSendOptions;
        private TabPage tabPageOffline;
        private CheckBox chbManageEmbeddedAttachments;
        private RadioButton rbWaitForServer;
        private RadioButton rbSendWithOutlook;
        private RadioButton rbPromptSender;
        private Label lblExpireFileLinks;
        private ComboBox cmbExpireFileLinks;
        private ComboBox cmbNotifications;
        private Label lblNotifications;
        private ComboBox cmbAuthentication;
        private Label lblAuthentication;

        #region IMessageOptions

        bool IMessageOptions.IsDisposed
        {
            get
            {
                return base.IsDisposed;
            }
        }

        DialogResult IMessageOptions.ShowDialog()
        {
            return ShowDialog();
        }

        #endregion
    }
}
