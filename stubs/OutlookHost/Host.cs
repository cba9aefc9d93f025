// Outlook host stand-in, not Outlook: the part of Outlook that loads the add-in. It builds the
// in-memory application (stubs/Outlook), creates the add-in's ThisAddIn, asks it for its ribbon
// and starts it, loads each ribbon from the add-in's own GetCustomUI and calls the callbacks the
// XML names by reflection, as Office does. Start and Shutdown run on a UI thread that pumps
// messages (Application.Run). The host's windows (HostForms.cs) and tests both drive this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using OutlookAddIn;

namespace OutlookHost
{
    public class Host : IDisposable
    {
        public const string EXPLORER_RIBBON_ID = "Microsoft.Outlook.Explorer";
        public const string COMPOSE_RIBBON_ID = "Microsoft.Outlook.Mail.Compose";
        /// <summary>Outlook's own Attach File command, which an add-in may repurpose.</summary>
        public const string ATTACH_FILE_COMMAND = "AttachFile";
        private static readonly XNamespace CUSTOM_UI = "http://schemas.microsoft.com/office/2006/01/customui";

        private readonly Dictionary<string, XElement> _ribbons = new Dictionary<string, XElement>();

        public Host(InMemoryApplication pApplication = null)
        {
            Application = pApplication ?? new InMemoryApplication();
            TaskPanes = new InMemoryCustomTaskPaneCollection();
        }

        public InMemoryApplication Application { get; private set; }
        public InMemoryCustomTaskPaneCollection TaskPanes { get; private set; }
        public ThisAddIn AddIn { get; private set; }
        public IRibbonExtensibility Ribbon { get; private set; }

        /// <summary>The ribbon UI each ribbon's onLoad got, by ribbon id.</summary>
        public Dictionary<string, InMemoryRibbonUI> RibbonUIs { get; } = new Dictionary<string, InMemoryRibbonUI>();

        /// <summary>
        /// On the UI thread: the add-in is created, hands over its ribbon, starts, and then the
        /// explorer's ribbon loads.
        /// </summary>
        public void Start()
        {
            AddIn = new ThisAddIn(Application, TaskPanes);
            Ribbon = AddIn.CreateRibbonExtensibilityObject();
            AddIn.OnStartup();
            LoadRibbon(EXPLORER_RIBBON_ID);
        }

        /// <summary>Closing Outlook: the explorer closes, then the add-in shuts down.</summary>
        public void Shutdown()
        {
            if (AddIn != null)
            {
                Application.Explorer.CloseWindow();
                AddIn.OnShutdown();
                AddIn = null;
            }
        }

        public void Dispose()
        {
            Shutdown();
            Application.Dispose();
        }

        /// <summary>
        /// The add-in's XML for the ribbon; the first time, its onLoad gets the ribbon UI. Null when
        /// the add-in has no custom UI for it.
        /// </summary>
        public XElement LoadRibbon(string pRibbonId)
        {
            XElement customUI;
            if (!_ribbons.TryGetValue(pRibbonId, out customUI))
            {
                string xml = Ribbon.GetCustomUI(pRibbonId);
                customUI = string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml);
                _ribbons[pRibbonId] = customUI;
                string onLoad = (string)customUI?.Attribute("onLoad");
                if (onLoad != null)
                {
                    // One ribbon UI serves all the add-in's ribbons, as in Outlook: an invalidation reaches every window.
                    InMemoryRibbonUI ribbonUI = RibbonUIs.Values.FirstOrDefault() ?? new InMemoryRibbonUI();
                    RibbonUIs[pRibbonId] = ribbonUI;
                    Ribbon.GetType().GetMethod(onLoad).Invoke(Ribbon, new object[] { ribbonUI });
                }
            }

            return customUI;
        }

        /// <summary>The ribbon's buttons, toggle buttons and check boxes (those inside menus too).</summary>
        public IEnumerable<XElement> Controls(string pRibbonId)
        {
            XElement customUI = LoadRibbon(pRibbonId);
            return customUI == null ? Enumerable.Empty<XElement>() : customUI.Descendants().Where(e =>
                e.Name == CUSTOM_UI + "button" || e.Name == CUSTOM_UI + "toggleButton" || e.Name == CUSTOM_UI + "checkBox");
        }

        public XElement Control(string pRibbonId, string pControlId)
        {
            return Controls(pRibbonId).Single(e => (string)e.Attribute("id") == pControlId);
        }

        /// <summary>The onAction of the add-in's command that repurposes an Outlook command, or null.</summary>
        public string CommandAction(string pRibbonId, string pIdMso)
        {
            XElement customUI = LoadRibbon(pRibbonId);
            return (string)customUI?.Descendants(CUSTOM_UI + "command").FirstOrDefault(e => (string)e.Attribute("idMso") == pIdMso)?.Attribute("onAction");
        }

        /// <summary>
        /// Calls the callback the control names in pAttribute (getLabel, getPressed, onAction ...)
        /// with a control whose context is pContext; a static value stands when there is no callback.
        /// </summary>
        public object Get(XElement pControl, string pAttribute, object pContext, params object[] pArguments)
        {
            string callback = (string)pControl.Attribute(pAttribute);
            if (callback == null)
            {
                string staticName = pAttribute.StartsWith("get") ? char.ToLowerInvariant(pAttribute[3]) + pAttribute.Substring(4) : null;
                return staticName == null ? null : (string)pControl.Attribute(staticName);
            }

            return Call(callback, new InMemoryRibbonControl((string)pControl.Attribute("id") ?? (string)pControl.Attribute("idMso"), pContext, (string)pControl.Attribute("tag")), pArguments);
        }

        /// <summary>
        /// A click: toggle buttons and check boxes pass their new pressed state, as Office does.
        /// </summary>
        public void Click(XElement pControl, object pContext)
        {
            if (pControl.Name == CUSTOM_UI + "button")
            {
                Get(pControl, "onAction", pContext);
            }
            else
            {
                bool pressed = Get(pControl, "getPressed", pContext) as bool? ?? false;
                Get(pControl, "onAction", pContext, !pressed);
            }
        }

        public void Click(string pRibbonId, string pControlId, object pContext)
        {
            Click(Control(pRibbonId, pControlId), pContext);
        }

        /// <summary>
        /// Outlook's Attach File command in a compose window (an inspector) or an inline response
        /// (the explorer): the add-in's repurposing callback when it has one (the add-in then asks
        /// for the files), else Outlook's own file dialog's choice is attached.
        /// </summary>
        public void AttachFileCommand(object pContext, Func<string[]> pChooseFiles)
        {
            string action = CommandAction(pContext is InMemoryExplorer ? EXPLORER_RIBBON_ID : COMPOSE_RIBBON_ID, ATTACH_FILE_COMMAND);
            if (action != null)
            {
                Call(action, new InMemoryRibbonControl(ATTACH_FILE_COMMAND, pContext), new object[] { false });
                return;
            }

            var mail = (InMemoryMailItem)((pContext as InMemoryInspector)?.CurrentItem ?? ((InMemoryExplorer)pContext).ActiveInlineResponse);
            foreach (string file in pChooseFiles() ?? new string[0])
            {
                mail.Attachments.Add(file, OlAttachmentType.olByValue);
            }
        }

        /// <summary>A control of the explorer's Compose Tools contextual tabs, which Outlook shows only for an inline response.</summary>
        public static bool InComposeTools(XElement pControl)
        {
            return pControl.Ancestors(CUSTOM_UI + "tabSet").Any(t => (string)t.Attribute("idMso") == "TabComposeTools");
        }

        /// <summary>
        /// A new mail in its compose window: the compose ribbon loads with the first inspector.
        /// </summary>
        public InMemoryMailItem Compose(string pTo, string pSubject, string pBody, string pCc = null)
        {
            InMemoryMailItem mail = Application.CreateMailItem();
            mail.To = pTo;
            mail.CC = pCc;
            mail.Subject = pSubject;
            mail.Body = pBody;
            mail.Display();
            LoadRibbon(COMPOSE_RIBBON_ID);
            return mail;
        }

        private object Call(string pCallback, IRibbonControl pControl, object[] pArguments)
        {
            int count = pArguments.Length + 1;
            MethodInfo method = Ribbon.GetType().GetMethods().Single(m => m.Name == pCallback && m.GetParameters().Length == count);
            try
            {
                return method.Invoke(Ribbon, new object[] { pControl }.Concat(pArguments).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
