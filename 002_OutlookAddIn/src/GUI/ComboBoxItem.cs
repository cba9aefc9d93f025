/*
 * Pairs a display string with a typed value, so list controls show Text through ToString while
 * code reads Value.
 */
using System;

namespace OutlookAddIn.GUI
{     
    public class ComboBoxItem<T>
    {
        public string Text { get; set; }
        public T Value { get; set; }
       
        public ComboBoxItem(String pText, T pValue)
        {
            Text = pText;
            Value = pValue;
        }

        public override string ToString()
        {
            return Text;
        }    
    }}
