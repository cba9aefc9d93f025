using System.Windows.Forms;

namespace OutlookAddIn.GUI.Forms
{
    /// <summary>
    /// Exposes the assembly attributes that the about box shows.
    /// </summary>
    public interface IAboutBox
    {
        string AssemblyTitle { get; }

        string AssemblyVersion { get; }

        string AssemblyBuild { get; }

        string AssemblyDescription { get; }

        string AssemblyProduct { get; }

        string AssemblyCopyright { get; }

        string AssemblyCompany { get; }

        DialogResult ShowDialog();
    }
}
