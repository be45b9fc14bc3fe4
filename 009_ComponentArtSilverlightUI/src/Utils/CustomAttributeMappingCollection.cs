/*
 * Holds AttributeMap entries and maps a name through them, returning the name unchanged when no
 * entry matches.
 */
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel; 

namespace ComponentArt.Silverlight.UI.Utils
{
    public class CustomAttributeMappingCollection : Collection<AttributeMap>, INotifyPropertyChanged
    {
        public CustomAttributeMappingCollection()
            : base() { }

        public string lookupAttr(string s)
        {
            string toAttr = s;
            // Searches in insertion order and returns the To of the first entry whose From equals
            // s, so later duplicates never apply.
            foreach (AttributeMap attrMap in this)
            {
                if (attrMap.From == toAttr)
                {
                    return attrMap.To;
                }
            }
            return toAttr;
        }

        /// <summary>
        /// PropertyChanged is raised only through explicit calls here, not when items are added or
        /// removed.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
