/*
 * Gives the applied policy settings and a saved copy, whether a policy was applied, and a set-only
 * owner form. It saves the policy through Serialize.
 */
using System.Windows.Forms;

namespace OutlookAddIn.Settings
{
    public interface IClientPolicy
    {
        IPolicySettings Settings { get; }

        bool PolicyApplied { get; }

        Form PolicyForm { set; }

        IPolicySettings SavedSettings { get; }

        void Serialize();
    }
}
