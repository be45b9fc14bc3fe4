/*
 * Holds NodeMap entries and expands a node name into one or more names: the first entry whose From
 * equals the input supplies its To split on commas, and an unmatched name comes back as a
 * one-element array.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel; 

namespace ComponentArt.Silverlight.UI.Utils
{
    public class CustomNodeMappingCollection : Collection<NodeMap>, INotifyPropertyChanged
    {
        public CustomNodeMappingCollection()
            : base() { }

        public string[] lookupNode(string s)
        {
            string fromNode = s;
            string[] toNode = new string[0];
            foreach (NodeMap NodeMap in this)
            {
                if (NodeMap.From == fromNode)
                {
                    // Split does not trim, so To "a, b" gives "a" and " b".
                    toNode = NodeMap.To.Split(',');
                    return toNode;
                }
            }
            toNode = new string[] { fromNode };
            return toNode;
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
