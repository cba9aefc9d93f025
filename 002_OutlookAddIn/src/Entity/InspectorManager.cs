/*
 * Keeps a wrapper for each open inspector window whose current item is a mail item, and wraps each
 * window at most once. The constructor subscribes to the inspectors collection's NewInspector
 * event and Dispose unsubscribes. A wrapper leaves the list when it raises its own Close event.
 * Every access to the wrapper list takes a lock on the list itself.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

using OutlookAddIn.Log;
using OutlookAddIn.Processors;

namespace OutlookAddIn.Entity
{
    public class InspectorManager : IInspectorManager
    {
        private readonly List<IOutlookInspector> _inspectorWindows;
        private readonly Outlook.Inspectors _inspectors;
        private readonly IEntityFactory _entityFactory;

        public InspectorManager(Outlook.Inspectors pInspectors, IEntityFactory pEntityFactory)
        {
            _inspectorWindows = new List<IOutlookInspector>();
            _inspectors = pInspectors;
            _entityFactory = pEntityFactory;

            ((Outlook.InspectorsEvents_Event)_inspectors).NewInspector += Inspectors_NewInspector;
        }

        public void Dispose()
        {
            ((Outlook.InspectorsEvents_Event)_inspectors).NewInspector -= Inspectors_NewInspector;
        }

        private void Inspectors_NewInspector(Outlook.Inspector pInspector)
        {
            // Skips inspectors that are already wrapped, compared by reference against each
            // wrapper's Window.
            if (FindOutlookInspector(pInspector) == null)
            {
                AddInspector(pInspector);
            }
        }

        private void AddInspector(Outlook.Inspector pInspector)
        {
            var outlookInspector = _entityFactory.CreateOutlookInspector(pInspector);

            // Wrappers for non-mail items are not kept and get no Close handler.
            if (outlookInspector.MailItem != null)
            {
                outlookInspector.Close += new EventHandler(WrappedInspectorWindow_Close);
                lock (_inspectorWindows)
                {
                    _inspectorWindows.Add(outlookInspector);
                }
            }
        }

        private void WrappedInspectorWindow_Close(object sender, EventArgs e)
        {
            // The cast expects the concrete OutlookInspector; any other implementation raising
            // Close here would throw InvalidCastException.
            var outlookInspector = (OutlookInspector)sender;
            outlookInspector.Close -= WrappedInspectorWindow_Close;

            lock (_inspectorWindows)
            {
                _inspectorWindows.Remove(outlookInspector);
            }
        }

        private IOutlookInspector FindOutlookInspector(object pWindow)
        {
            lock (_inspectorWindows)
            {
                foreach (var outlookInspector in _inspectorWindows)
                {
                    // This is a reference comparison because pWindow is typed as object.
                    if (outlookInspector.Window == pWindow)
                    {
                        return outlookInspector;
                    }
                }

                return null;
            }
        }
    }
}
