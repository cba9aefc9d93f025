/*
 * Extension helpers that store typed values in WinForms combo boxes by wrapping each one in a
 * ComboBoxItem<T>, then select items or read the selection back by that value.
 */
using OutlookAddIn.GUI;
using System.Windows.Forms;

namespace OutlookAddIn.Extensions
{
    static class ComboBoxExtensions
    {
        #region Extension Methods

        /// <summary>
        /// Selects the item whose value matches the given value
        /// </summary>
        public static void SelectByValue<T>(this ComboBox pComboBox, T pValue)
        {
            // Scans items in order and selects the first whose value Equals pValue; if nothing
            // matches, the current selection is left unchanged.
            for (int i = 0; i < pComboBox.Items.Count; i++)
            {
                if ((pComboBox.Items[i] as ComboBoxItem<T>).Value.Equals(pValue))
                {
                    pComboBox.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the value of the selected item
        /// </summary>
        public static T GetSelectedValue<T>(this ComboBox pComboBox)
        {
            // Requires a selected item, and T must be the type CreateAndAddItem used for that
            // item, or the cast fails.
            return ((ComboBoxItem<T>)pComboBox.SelectedItem).Value;
        }

        public static void CreateAndAddItem<T>(this ComboBox pComboBox, string pText, T pValue)
        {
            ComboBoxItem<T> comboBoxItem = new ComboBoxItem<T>(pText, pValue);
            pComboBox.Items.Add(comboBoxItem);
        }

        #endregion
    }
}
