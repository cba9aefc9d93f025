/*
 * Applies Outlook's user-interface language to the add-in's resource classes, so their localized
 * strings follow Outlook's UI language. The public method does the reflective work inside a try
 * block and logs any exception, so a failure leaves the resources on their default culture instead
 * of propagating to the caller.
 */
using Microsoft.Office.Core;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace OutlookAddIn.Resources
{
    internal static class Globalization
    {
        public static void SetAssembliesResourcesLanguage(Microsoft.Office.Interop.Outlook.Application pApplication)
        {
            // Matched against each loaded assembly's manifest module name, ignoring case; only
            // assemblies already loaded into the current AppDomain are reached.
            string[] addinAssemblies = new string[] { "OutlookAddIn.dll" };
            try
            {
                SetAssembliesResourcesLanguage(addinAssemblies, pApplication);
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry("Exception setting resource language", ex);
            }
        }

        private static void SetAssembliesResourcesLanguage(string[] pAddinAssemblies, Microsoft.Office.Interop.Outlook.Application pApplication)
        {
            int languageId = pApplication.LanguageSettings.LanguageID[MsoAppLanguageID.msoLanguageIDUI];
            // A language ID with no matching .NET culture makes this constructor throw, and the
            // public overload catches and logs that.
            CultureInfo culture = new CultureInfo(languageId);

            AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => CollectionExtensions.ContainsCaseInsensitive(pAddinAssemblies, assembly.ManifestModule.Name))
                .ToList()
                .ForEach(assembly => assembly.GetTypes()
                    .Where(type => type.IsClass && type.Namespace != null && type.Namespace.Contains(".Resources"))
                    .ToList()
                    .ForEach(type =>
                    {
                        // Resource classes are expected to expose a non-public static Culture
                        // property; classes in a ".Resources" namespace without one, such as this
                        // class, are skipped.
                        PropertyInfo cultureProperty = type.GetProperty("Culture", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                        if (cultureProperty != null)
                        {
                            // A null target sets the static property, so later resource lookups
                            // through that class use this culture.
                            cultureProperty.SetValue(null, culture, null);
                        }
                    }));
        }
    }
}
