// Outlook host stand-in, not Office: the ribbon a host hands the add-in's onLoad callback, which
// records every invalidation and tells the host of it; the control a host passes to the add-in's
// ribbon callbacks; and the language settings (the UI language, 1033 unless given).
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public class InMemoryRibbonUI : IRibbonUI
    {
        private readonly List<string> _invalidations = new List<string>();

        /// <summary>Raised with the control's id, or null when the whole ribbon was invalidated.</summary>
        public event Action<string> Invalidated;

        /// <summary>Every invalidation so far, in order; null stands for the whole ribbon.</summary>
        public string[] Invalidations
        {
            get { lock (_invalidations) { return _invalidations.ToArray(); } }
        }

        public void Invalidate()
        {
            Record(null);
        }

        public void InvalidateControl(string pControlID)
        {
            Record(pControlID);
        }

        private void Record(string pControlID)
        {
            lock (_invalidations) { _invalidations.Add(pControlID); }
            Invalidated?.Invoke(pControlID);
        }
    }

    public class InMemoryRibbonControl : IRibbonControl
    {
        /// <param name="pContext">The Explorer or Inspector the control is shown in.</param>
        /// <param name="pTag">The tag attribute of the control's ribbon XML.</param>
        public InMemoryRibbonControl(string pId, object pContext, string pTag = null)
        {
            Id = pId;
            Context = pContext;
            Tag = pTag;
        }

        public string Id { get; private set; }
        public object Context { get; private set; }
        public string Tag { get; private set; }
    }

    public class InMemoryLanguageSettings : LanguageSettings, LanguageIdIndexer
    {
        private readonly int _uiLanguage;

        public InMemoryLanguageSettings(int pUiLanguage)
        {
            _uiLanguage = pUiLanguage;
        }

        /// <summary>One language for every use: the UI's.</summary>
        public int this[MsoAppLanguageID pId] { get { return _uiLanguage; } }

        public LanguageIdIndexer LanguageID { get { return this; } }
    }
}
