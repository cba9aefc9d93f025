/*
 * Finds the mail item the user is working on from an Explorer or Inspector context. When no
 * context is given, it uses the application's active window. It also wraps such contexts as window
 * handles for dialogs. Inline replies in the reading pane are read through a late-bound property
 * lookup. Any failure gives null instead of an exception.
 */
using System;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;

namespace OutlookAddIn.GUI
{
    public static class ActiveMailItem
    {
        public static MailItem GetActiveMailItem( object pContext, Application pApplication )
        {
            MailItem activeMailItem = null;

            object context = pContext;

            if (context == null)
            {
                // With no context given, the currently active window decides whether the Explorer
                // path or the Inspector path applies.
                context = pApplication.ActiveWindow();
            }

            try
            {
                // Inline responses are only queried from 2013 onward; in an Explorer with no
                // inline reply open, the result stays null.
                if ( context is Explorer && ThisAddIn.OutlookMajorVersion >= (int)OUTLOOK_VERSION.OUTLOOK_2013)	// only available in word review mode currently
                {
                    activeMailItem = GetActiveInlineResponseMailItem( pApplication );
                }

                if ( context is Inspector )
                {
                    // The as cast gives null when the open item is not mail, such as a contact or
                    // meeting.
                    activeMailItem = ((Inspector)context).CurrentItem as MailItem;
                }
            }
            catch ( System.Exception e )
            {
                Logger.Log.Debug( "Error getting active mail item", e );
            }
            return activeMailItem;
        }

        public static OutlookWin32Window GetActiveWindow(object pContext)
        {
            OutlookWin32Window win32Window = null;

            // Any other context type, including null, returns null.
            if (pContext is Explorer)
            {
                win32Window = new OutlookWin32Window(pContext as Explorer);
            }
            else if (pContext is Inspector)
            {
                win32Window = new OutlookWin32Window(pContext as Inspector);
            }

            return win32Window;
        }


        private static MailItem GetActiveInlineResponseMailItem(Application pApplication)
        {
            MailItem activeInlineMailItem = null;

            try
            {
                // The wrapper releases the explorer's COM reference when the using block ends,
                // even if the lookup throws.
                using (var activeExplorer = pApplication.ActiveExplorer().WithComCleanup() )
                {
                    // The property is read by name through reflection rather than a typed member;
                    // if it is missing the call throws and is logged, and a non-mail result
                    // becomes null.
                    activeInlineMailItem = activeExplorer.Resource.GetType().InvokeMember("ActiveInlineResponse",
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, activeExplorer.Resource,
                        null) as MailItem;
                }
            }
            catch ( System.Exception e )
            {
                Logger.Log.Error( "Getting active inline response mail item", e );
            }
            return activeInlineMailItem;
        }
    }
}
