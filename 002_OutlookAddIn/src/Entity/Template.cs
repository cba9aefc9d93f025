/*
 * Fills in the variables of an email template for a sharing package: a workspace link, one line
 * per shared file with its link and size, the expiry text, and the To and CC recipient lists.
 * ReplaceTemplateVariables runs these steps in a fixed order on a CRLF-separated template, and
 * each step rewrites the whole string through a ref parameter. When there is no workspace link,
 * file or recipient list to show, the line holding that variable is dropped; for the workspace
 * link, the line after it goes too. HTML templates get URL and HTML encoding and anchor tags,
 * while plain-text ones get bare values, with file links in double quotes.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Resources.Entity;
using OutlookAddIn.Service.DTO.Workspace;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using InvalidOperationException=System.InvalidOperationException;

namespace OutlookAddIn.Entity
{
    public class Template : ITemplate
    {
        /// <summary>
        /// The href uses single quotes; callers HTML-encode the URL before formatting.
        /// </summary>
        private const string ANCHOR_TAG_FORMAT_STRING = "<a href='{0}'>{1}</a>";

        private const string WORKSPACE_LINK_VAR = "%WORKSPACE_LINK%";
        private const string FILE_SIZE_VAR = "%FILE_SMART_SIZE%";
        private const string FILE_LINK_VAR = "%FILE_LINK%";
        private const string EXPIRE_VAR = "%DATE_EXPIRE%";
        private const string TO_RECIPIENTS_VAR = "%RECIPIENTS%";
        private const string CC_RECIPIENTS_VAR = "%CC_RECIPIENTS%";

        /// <summary>
        /// Separator used to split and rejoin templates; a template with bare LF line endings is
        /// treated as a single line.
        /// </summary>
        private const string CARRIAGE_RETURN = "\r\n";
        private const string RECIPIENT_DISPLAY_SEPARATOR = ", ";

        private readonly IAddinSettings    _addinSettings;
        private readonly IServerPolicy     _serverPolicy;

        public Template(IAddinSettings pAddinSettings, IServerPolicy pServerPolicy)
        {
            _addinSettings = pAddinSettings;
            _serverPolicy = pServerPolicy;
        }

        public string ReplaceTemplateVariables(IPackage pPackage, string pTemplate, string pEmailAddress, 
                                               bool pTreatAsSentItem, bool pIsHtmlTemplate) 
        {
            // Workspace and file-link lines are settled before the single-value variables. A
            // file-link line copied once per file therefore still has its later variables filled
            // in every copy.
            ReplaceWorkspaceLinkVariable(pPackage, pEmailAddress, pTreatAsSentItem, pIsHtmlTemplate, 
                                         ref pTemplate);
            ReplaceFileLinkVariable(pPackage, pEmailAddress, pTreatAsSentItem, pIsHtmlTemplate, ref pTemplate);
            ReplaceExpireVariable(pPackage, ref pTemplate);
            ReplaceToRecipientVariable(pPackage, pIsHtmlTemplate, ref pTemplate);
            ReplaceCcRecipientVariable(pPackage, pIsHtmlTemplate, ref pTemplate);

            return pTemplate;
        }

        /// <summary>
        /// Context:
        /// Expanded recipients are not accessible from WorkspaceParticipants.
        /// We do have the selected email address so we can use that to determine who to send to.
        /// However, a "workspace" link will NOT exist in expanded recipient links because expanded recipients are personalized by definition.
        /// So even if we have an expanded recipient, we don't have access to WorkspaceParticipants to reference files.
        ///
        /// To make the templating more generic then, we'll replace workspace variables ONLY here and only in terms of workspace
        /// information.  This reduces the amount of confusion and interchange between expanded and workspace recipient data.
        ///
        /// We'll also skip this method for sent emails since they will have no outbox phase package to draw data from. But see
        /// above Context.
        /// </summary>
        private void ReplaceWorkspaceLinkVariable(IPackage pPackage, string pEmailAddress, bool pTreatAsSentItem, bool pIsHtmlTemplate, ref string pTemplate)
        {
            if(pTreatAsSentItem)
            {
                // Drops the line holding the variable plus the line after it.
                ExcludeTemplateLineContainingVariable(WORKSPACE_LINK_VAR, 1, ref pTemplate);

                return;
            }

            // The workspace itself is listed as a file with an empty name, and the last such entry
            // of the matched participant supplies the link.
            WorkspaceFile workspaceFile = GetParticipantByEmail(pPackage, pEmailAddress).Files.LastOrDefault(f => string.IsNullOrEmpty(f.Name));

            if(workspaceFile == null)
            {
                ExcludeTemplateLineContainingVariable(WORKSPACE_LINK_VAR, 1, ref pTemplate);

                return;
            }

            // An absolute URL wins; otherwise the relative URL is combined with the server's base
            // URL.
            string workspaceLink = !string.IsNullOrWhiteSpace(workspaceFile.AbsoluteUrl)
                                       ? workspaceFile.AbsoluteUrl
                                       : UriUtils.Combine(_serverPolicy.Settings.BaseUrl, workspaceFile.Url);
            // Plain text shows the resource label followed by the raw link.
            string name          = $"{Resources.Entity.Template.WorkspaceLinkName} {workspaceLink}";

            if(pIsHtmlTemplate)
            {
                // The link is path-encoded, then HTML-encoded for the href attribute. The anchor
                // text is only the resource label.
                workspaceLink = HttpUtility.UrlPathEncode(workspaceLink);
                workspaceLink = HttpUtility.HtmlEncode(workspaceLink);

                name          = string.Format(ANCHOR_TAG_FORMAT_STRING, workspaceLink, Resources.Entity.Template.WorkspaceLinkName);
            }

            ReplaceTemplateVariable(WORKSPACE_LINK_VAR, name, ref pTemplate);
        }

        private void ReplaceExpireVariable(IPackage pPackage, ref string pTemplate)
        {
            DateTime expireTimeUtc = DateUtils.ConvertFromUnixTimestampToUtc(pPackage.Workspace.ExpireTime);

            // An IMMEDIATELY expiration shows the first-use text. Any other unit shows the
            // workspace expiry, a Unix timestamp converted to UTC and formatted.
            string expireTime = pPackage.Settings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY
                                    ? Resources.Entity.Template.ExpireOnFirstUse
                                    : DateUtils.FormatUtcDateTime(expireTimeUtc);

            ReplaceTemplateVariable(EXPIRE_VAR, expireTime, ref pTemplate);
        } 

        private void ReplaceToRecipientVariable(IPackage pPackage, bool pIsHtmlTemplate, ref string pTemplate) 
        {
            ReplaceRecipientVariable(pPackage, OlMailRecipientType.olTo, TO_RECIPIENTS_VAR, pIsHtmlTemplate, ref pTemplate);
        }

        private void ReplaceCcRecipientVariable(IPackage pPackage, bool pIsHtmlTemplate, ref string pTemplate)
        {
            ReplaceRecipientVariable(pPackage, OlMailRecipientType.olCC, CC_RECIPIENTS_VAR, pIsHtmlTemplate, ref pTemplate);
        } 

        private void ReplaceRecipientVariable(IPackage pPackage, OlMailRecipientType pRecipientType, string pTemplateVar, bool pIsHtmlTemplate, ref string pTemplate)
        {
            // A deferred query filtered by recipient type; for HTML templates each address is
            // HTML-encoded.
            IEnumerable<string> recipients = pPackage.ExpandedRecipients
                                                     .Where(r => r.Type == pRecipientType)
                                                     .Select(r => pIsHtmlTemplate
                                                                      ? HttpUtility.HtmlEncode(r.Rfc822Address)
                                                                      : r.Rfc822Address);

            // The list is shown only when the package has more than one expanded recipient and at
            // least one of this type. Example: To a and b with no CC gives "a, b" for %RECIPIENTS%
            // and drops the %CC_RECIPIENTS% line, while a single recipient drops both lines.
            if(pPackage.ExpandedRecipients.Count() > 1 && recipients.Count() > 0)
            {
                string recipientsString = string.Join(Template.RECIPIENT_DISPLAY_SEPARATOR, recipients);

                ReplaceTemplateVariable(pTemplateVar, recipientsString, ref pTemplate);
            }
            else
                ExcludeTemplateLineContainingVariable(pTemplateVar, 0, ref pTemplate);
        }

        private void ReplaceFileLinkVariable(IPackage pPackage, string pEmailAddress, bool pTreatAsSentItem, 
                                             bool pIsHtmlTemplate, ref string pTemplate)
        {
            // Each line containing %FILE_LINK% is replaced by one copy per file, so with zero
            // files that line disappears. Other lines pass through unchanged.
            string[] templateLines = pTemplate.Split(new[] { CARRIAGE_RETURN }, StringSplitOptions.None);
            List<string> lines = new List<string>();

            templateLines.ToList().ForEach(line => 
            { 
                // Create a new line for each file link.
                if(line.Contains(FILE_LINK_VAR))
                    CreateFileLinkLines(pPackage, pTreatAsSentItem, pIsHtmlTemplate, pEmailAddress, line, lines);
                else
                    lines.Add(line);
            });

            pTemplate = string.Join(CARRIAGE_RETURN, lines);
        }

        private void CreateFileLinkLines(IPackage pPackage, bool pTreatAsSentItem, bool pIsHtmlTemplate,
                                         string pEmailAddress, string pTemplateLine, List<string> pLines)
        {
            WorkspaceParticipant participant = GetParticipantByEmail(pPackage, pEmailAddress);
            // Sent items take every file of the workspace; otherwise only the files of the
            // participant matched by email are used.
            List<WorkspaceFile>  files       = pTreatAsSentItem ? pPackage.Workspace?.Files : participant.Files;

            if(files != null)
            {
                // Entries lacking a name or URL, such as the workspace's own nameless entry, are
                // skipped.
                foreach(WorkspaceFile wsFile in files.Where(f => !string.IsNullOrWhiteSpace(f.Name) && !string.IsNullOrWhiteSpace(f.Url)))
                    pLines.Add(CreateFileLinkLine(pPackage, pIsHtmlTemplate, wsFile, pTemplateLine));
            }
        }

        private string CreateFileLinkLine(IPackage pPackage, bool pIsHtmlTemplate, WorkspaceFile pWorkspaceFile, string pTemplateLine)
        {
            string newLine  = string.Copy(pTemplateLine);

            // The size comes from the package file whose name matches case-insensitively, and
            // First requires that such a file exists.
            string fileSize = IOUtils.FormatFileSize(GetPackageFileFromWorkspace(pPackage, pWorkspaceFile.Name).Size, true, true);
            string fileUrl  = !string.IsNullOrWhiteSpace(pWorkspaceFile.AbsoluteUrl)
                                  ? pWorkspaceFile.AbsoluteUrl
                                  : UriUtils.Combine(_serverPolicy.Settings.BaseUrl, pWorkspaceFile.Url);
            
            // Path encoding applies in both formats. HTML also encodes the URL and the file name
            // and wraps them in an anchor, while plain text puts the URL in double quotes.
            fileUrl = HttpUtility.UrlPathEncode(fileUrl);

            fileUrl = pIsHtmlTemplate
                          ? string.Format(ANCHOR_TAG_FORMAT_STRING, HttpUtility.HtmlEncode(fileUrl), HttpUtility.HtmlEncode(pWorkspaceFile.Name))
                          : $"\"{fileUrl}\"";

            ReplaceTemplateVariable(FILE_LINK_VAR, fileUrl, ref newLine);
            ReplaceTemplateVariable(FILE_SIZE_VAR, fileSize, ref newLine);

            return newLine;
        }

        private void ExcludeTemplateLineContainingVariable(string pTemplateVar, uint pNumTrailingLinesToOmit,
                                                           ref string pTemplate)
        {
            // Trailing lines are counted off only after the first match. Later lines holding the
            // variable are still dropped, but without their trailing lines. Example with one
            // trailing line: A, B %X%, C, D becomes A, D.
            string[] templateLines = pTemplate.Split(new[] { CARRIAGE_RETURN }, StringSplitOptions.None);
            List<string> lines = new List<string>();
            bool startExclusion = false;

            foreach(string line in templateLines)
            {
                if(startExclusion && pNumTrailingLinesToOmit > 0)
                    --pNumTrailingLinesToOmit;
                else
                {
                    if(!line.Contains(pTemplateVar))
                        lines.Add(line);
                    else
                        startExclusion = true;
                }
            }

            pTemplate = string.Join(CARRIAGE_RETURN, lines);
        }

        private void ReplaceTemplateVariable(string pVariable, string pValue, ref string pTemplate)
        {
            // A null value leaves the variable in the template as it is.
            if(pValue != null)
            {
                while(pTemplate.IndexOf(pVariable) >= 0)
                    pTemplate = pTemplate.Replace(pVariable, pValue);
            }
        }

        private IPackageFile GetPackageFileFromWorkspace(IPackage pPackage, string pFileName)
        {
            return pPackage.Files.Where(f => string.Compare(f.Name, pFileName, StringComparison.CurrentCultureIgnoreCase) == 0).First();
        }

        /// <summary>
        /// Emails are matched ignoring case. When no participant matches, the first participant is
        /// used, and a missing workspace or participant list yields null.
        /// </summary>
        private WorkspaceParticipant GetParticipantByEmail(IPackage pPackage, string pEmail)
        {
            //try to use user selected email address to find participant entry
            var participants = pPackage.Workspace?.Participants?
                                       .Where(p => string.Compare(p.Email, pEmail, StringComparison.CurrentCultureIgnoreCase) == 0);

            //if participant with user selected email address doesn't exist in workspace, use default participant
            if(participants == null || !participants.Any())
                return pPackage.Workspace?.Participants?.First();

            return participants.First();
        }
    }
}
