/*
 * Prepends a filled-in template to an Outlook message body, in whatever format the message uses.
 * SetEmail must be called before any other member except ReplaceTemplateVariables, because the
 * other methods read the MailItem of the stored email. AlterBody chooses the package's HTML or
 * plain-text template by the item's body format. It lets ITemplate fill in the variables, then
 * places the result at the top of the package's stored body and writes that back to the item. For
 * sent items a do-not-forward header is placed above the template. A body in any other format is
 * left untouched.
 */
using Microsoft.Office.Interop.Outlook;
using System.Text.RegularExpressions;

namespace OutlookAddIn.Entity
{
    using OutlookAddIn.Resources.Entity;
    using System;

    public class Body : IBody
    {
        /// <summary>
        /// Used when the incoming body is null or empty, so the HTML template still lands between
        /// body tags.
        /// </summary>
        private const string  EMPTY_HTML_BODY     = "<html><body></body></html>";
        private const string  DOUBLE_CARRIAGE_RETURN       = "\r\n\r\n";

        private readonly ITemplate _template;
        /// <summary>
        /// Set by SetEmail and null until then.
        /// </summary>
        private IEmail _email;

        public Body(ITemplate pTemplate)
        {
            _template = pTemplate;
        }

        public void SetEmail(IEmail pEmail)
        {
            _email = pEmail;
        }

        public OlBodyFormat GetFormat()
        {
            return _email.MailItem.BodyFormat;
        }

        public string GetBody()
        {
            // HTMLBody is the fallback, so a format other than HTML or plain text, such as rich
            // text, still returns the HTML form.
            string body = _email.MailItem.HTMLBody;

            if(_email.MailItem.BodyFormat == OlBodyFormat.olFormatHTML)
                body = _email.MailItem.HTMLBody;
            else if(_email.MailItem.BodyFormat == OlBodyFormat.olFormatPlain)
                body = _email.MailItem.Body;

            return body;
        }

        public void AlterBody(IPackage pPackage, string pEmailAddress, bool pTreatAsSentItem)
        {
            InjectContentTopOfBody(pPackage, pEmailAddress, pTreatAsSentItem);
        }

        public string ReplaceTemplateVariables(IPackage pPackage, string pTemplate, string pEmailAddress, bool pTreatAsSentItem,
                                               bool pIsHtmlTemplate)
        {
            return _template.ReplaceTemplateVariables(pPackage, pTemplate, pEmailAddress, pTreatAsSentItem, pIsHtmlTemplate);
        }

        private void InjectContentTopOfBody(IPackage pPackage, string pEmailAddress, bool pTreatAsSentItem)
        {
            // The starting text is the body held by the package, not the item's current body, so
            // whatever the item holds now is overwritten.
            string body = pPackage.EmailBody;
            string doNotForwardHeader = string.Format(Resources.Entity.Body.DoNotForwardHeader, "EFT Outlook Add-in");

            if(_email.MailItem.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                string htmlTemplate = pPackage.TemplateHtml;

                // The template's own html and body wrapper is stripped first, so only its inner
                // markup is nested inside the message's body tag.
                PrepareHtmlTemplate(ref htmlTemplate);

                string preppedHtmlTemplate = ReplaceTemplateVariables(pPackage, htmlTemplate, pEmailAddress,
                                                                      pTreatAsSentItem, true);

                body = InjectHtmlTopOfBody(body, preppedHtmlTemplate);

                if (pTreatAsSentItem)
                {
                    // This second insertion writes the item's HTMLBody itself. Because it goes in
                    // right after the body tag, the header ends up above the template inserted
                    // just before.
                    InjectHtmlTopOfBody(body, doNotForwardHeader);
                }            
            }
            else if(_email.MailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                string textTemplate = pPackage.TemplateText;
                string preppedTextTemplate = ReplaceTemplateVariables(pPackage, textTemplate, pEmailAddress, pTreatAsSentItem,
                                                                      false);

                body = InjectTextTopOfBody(body, preppedTextTemplate);

                if(pTreatAsSentItem)
                {
                    // This also writes the item's Body directly, and prefixing the header places
                    // it above the template and its blank line.
                    InjectTextTopOfBody(body, doNotForwardHeader);
                }
            }
        }

        private void PrepareHtmlTemplate(ref string pTemplate)
        {
            // The pattern is greedy and Singleline, so it spans from the first <html> to the last
            // <body> followed by CRLF. A body tag with attributes, or with no line break after it,
            // is not matched, and then the header is kept.
            const string htmlHeader = @"<html>.*<body>\r\n";
            const string htmlTrailer = @"</body>.*</html>";

            Regex htmlHeaderRegex = new Regex(htmlHeader, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Regex htmlTrailerRegex = new Regex(htmlTrailer, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            pTemplate = htmlHeaderRegex.Replace(pTemplate, string.Empty);
            pTemplate = htmlTrailerRegex.Replace(pTemplate, string.Empty);
        }

        private string InjectHtmlTopOfBody(string pBody, string pHtml)
        {
            pBody = string.IsNullOrEmpty(pBody) ? EMPTY_HTML_BODY : pBody;

            // Example: for <html><body></body></html>, "<body" is at 6 and its closing ">" at 11,
            // so the HTML is inserted at 12, just inside the tag. With no body tag, or when ">" is
            // the last character, the HTML is appended at the end.
            int injStartIdx = pBody.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            int injEndIdx   = pBody.Length;

            if(injStartIdx >= 0)
            {
                injStartIdx = pBody.IndexOf(">", injStartIdx);

                if(injStartIdx >= 0 && injStartIdx < pBody.Length - 1)
                    injEndIdx = injStartIdx + 1;
            }

            pBody = pBody.Insert(injEndIdx, pHtml);

            _email.MailItem.HTMLBody = pBody;

            return pBody;
        }

        /// <summary>
        /// An empty body becomes the text alone; otherwise the text and a blank line go in front.
        /// In both cases the item's Body is overwritten.
        /// </summary>
        private string InjectTextTopOfBody(string pBody, string pText)
        {
            if(!string.IsNullOrEmpty(pBody))
                pBody = pBody.Insert(0, pText + DOUBLE_CARRIAGE_RETURN);
            else
                pBody = pText;

            _email.MailItem.Body = pBody;
            return pBody;
        }
    }
}
