/*
 * Keeps a chart's visual tree as a map from names to either WPF FrameworkElements or nested
 * ChartVisual nodes. Adding or setting under a name that is already used first takes the old
 * content out of its parent. ReplaceElements merges a freshly built tree into the current one,
 * swapping elements at the same index in their panels so their order is kept across a rebuild.
 * Remove and Detach take elements off their panels and recurse into child nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a logical node in a chart's visual tree.
    /// </summary>
    /// <remarks>
    /// A chart's visual tree is built out of ChartVisual nodes that
    /// contain other ChartVisual nodes/FrameworkElements, or FrameworkElements. 
    /// </remarks>
    internal class ChartVisual
    {
        /// <summary>
        /// Keys are unique names; values are FrameworkElement or ChartVisual, and the methods below
        /// branch on that type.
        /// </summary>
        private Dictionary<string, object> elements = new Dictionary<string, object>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartVisual"/> class.
        /// </summary>
        public ChartVisual()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartVisual"/> class.
        /// </summary>
        /// <param name="visualElement">
        /// The visual element.
        /// </param>
        public ChartVisual(FrameworkElement visualElement)
        {
            // A node made from one element stores it under the key "Child".
            Add("Child", visualElement);
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        public int Count
        {
            get { return elements.Count; }
        }

        /// <summary>
        /// Gets or sets the object shown.
        /// </summary>
        public object ObjectShown
        {
            get ;
            set ;
        }

        /// <summary>
        /// Adds the specified name.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="visualElement">
        /// The visual element.
        /// </param>
        public void Add(string name, FrameworkElement visualElement)
        {
            object o;
            // An existing entry under the name is detached and overwritten; a new name is simply
            // added. A null element is stored as given.
            if (elements.TryGetValue(name, out o))
            {
                if (o is ChartVisual) (o as ChartVisual).Detach();
                else Utils.Detach(o as FrameworkElement);
                elements[name] = visualElement;
            }
            else
            {
                elements.Add(name, visualElement);
            }
        }

        /// <summary>
        /// Adds the specified name.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="childChartVisual">
        /// The child chart visual.
        /// </param>
        public void Add(string name, ChartVisual childChartVisual)
        {
            object o;
            // An existing entry is removed, and so detached, first. A null child then leaves the
            // name absent, so passing null deletes the entry.
            if (elements.TryGetValue(name, out o))
            {
                Remove(name);
            }
            if (childChartVisual != null)
            {
                elements.Add(name, childChartVisual);
            }
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        public void Remove(string key)
        {
            object o = null;
            // An element is taken off screen through Utils.Detach, and a child node through its
            // own recursive Detach, before the key is dropped. An unknown key is ignored.
            if (elements.TryGetValue(key, out o))
            {
                if (o is FrameworkElement)
                {
                    Utils.Detach(o as FrameworkElement);
                }
                else if (o is ChartVisual)
                {
                    (o as ChartVisual).Detach();
                }
                elements.Remove(key);
            }
        }

        /// <summary>
        /// Deletes the specified cv.
        /// </summary>
        /// <param name="cVisual">
        /// The cv.
        /// </param>
        public void Delete(ChartVisual cVisual)
        {
            string s = null;
            // Finds the first entry whose value equals the given node. It drops the entry from the
            // map without detaching anything, unlike Remove. The loop breaks before removing, so
            // the dictionary is never changed while it is being enumerated.
            foreach (KeyValuePair<string, object> o in elements)
            {
                if (object.Equals(o.Value, cVisual))
                {
                    s = o.Key;
                    break;
                }
            }
            if (s != null)
            {
                elements.Remove(s);
            }
        }

        /// <summary>
        /// Detaches this instance.
        /// </summary>
        public void Detach()
        {
            // Removes every element from its parent Panel, recursing into child nodes, then clears
            // the map. An element whose parent is not a Panel stays where it is but is still
            // dropped from the map.
            if (elements == null || elements.Count == 0) return;
            foreach (KeyValuePair<string, object> eo in elements)
            {
                FrameworkElement fe = eo.Value as FrameworkElement;
                if (fe != null)
                {
                    Panel panel = fe.Parent as Panel;
                    if (panel != null)
                    {
                        panel.Children.Remove(fe);
                    }
                }
                else
                {
                    ChartVisual cv = eo.Value as ChartVisual;
                    if (cv != null)
                    {
                        cv.Detach();
                    }
                }
            }
            elements.Clear();
        }

        /// <summary>
        /// Replaces the elements.
        /// </summary>
        /// <param name="newVisual">
        /// The new visual.
        /// </param>
        internal void ReplaceElements(ChartVisual newVisual)
        {
            // Merging a node with itself has nothing to do, so it returns at once.
            if (newVisual == this) return;
            // Collects keys present in both trees whose old and new values are both nodes or both
            // elements; every other old key is removed later, and every other new key is added.
            Collection<string> elementsHandled = new Collection<string>();
            foreach (KeyValuePair<string, object> eo1 in newVisual.elements)
            {
                object o;
                if (elements.TryGetValue(eo1.Key, out o))
                {
                    // A node is merged recursively, and an element is swapped in its panel; in
                    // both cases the map then points to the new value.
                    if (o is ChartVisual && eo1.Value is ChartVisual)
                    {
                        elementsHandled.Add(eo1.Key);
                        (o as ChartVisual).ReplaceElements(eo1.Value as ChartVisual);
                        elements[eo1.Key] = eo1.Value;
                    }
                    else if (o is FrameworkElement && eo1.Value is FrameworkElement)
                    {
                        elementsHandled.Add(eo1.Key);
                        Replace(o as FrameworkElement, eo1.Value as FrameworkElement);
                        elements[eo1.Key] = eo1.Value;
                    }
                }
            }

            {
                // Old keys missing from the handled set are detached and removed. They are first
                // gathered into a list because Remove changes the dictionary, which must not
                // happen while it is being enumerated.
                Collection<string> toRemove = new Collection<string>();
                foreach (KeyValuePair<string, object> ec in elements)
                {
                    if (!elementsHandled.Contains(ec.Key))
                    {
                        toRemove.Add(ec.Key);
                    }
                }
                foreach (string s in toRemove)
                {
                    Remove(s);
                }
                // New keys not handled above are added as they are; they are not put into any
                // panel here.
                foreach (KeyValuePair<string, object> en in newVisual.elements)
                {
                    if (!elementsHandled.Contains(en.Key))
                    {
                        elements.Add(en.Key, en.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Swapping at the same index keeps the new element at the old one's place in the panel's
        /// child order. Returns false, changing nothing, when the old element has no Panel parent
        /// or is not among its children; the same element on both sides counts as done.
        /// </summary>
        private bool Replace(FrameworkElement oldElement, FrameworkElement newElement)
        {
            if (oldElement == newElement)
            {
                return true;
            }
            Panel panel = oldElement.Parent as Panel;
            if (panel != null)
            {
                UIElementCollection panelChildren = panel.Children;
                int index = panelChildren.IndexOf(oldElement);
                if (index >= 0)
                {
                    panelChildren.RemoveAt(index);
                    panelChildren.Insert(index, newElement);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a <see cref="FrameworkElement"/> or a <see cref="ChartVisual"/> 
        /// from the <see cref="ChartVisual"/> tree.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns></returns>
        internal object this[string key]
        {
            get
            {
                // An unknown key gives null rather than throwing.
                object result = null;
                if (elements.TryGetValue(key, out result))
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Setting the element already stored does nothing; otherwise the current entry is
                // detached before the map is overwritten.
                object child = null;
                if (elements.TryGetValue(key, out child))
                {
                    FrameworkElement fe = child as FrameworkElement;
                    if (child == value)
                    {
                        return;
                    }
                    if (child is ChartVisual) (child as ChartVisual).Detach();
                    else Utils.Detach(fe);
                }
                elements[key] = value;
            }
        }

        internal void Dump(int depth)
        {
            // Walks the tree depth first, descending into child nodes and stopping after 51
            // entries in any one node.
            string offset = "";
            for (int i = 0; i < depth; i++) offset += "  ";
            int count = 0;
            foreach (KeyValuePair<string, object> eo in elements)
            {
                if (eo.Value is ChartVisual)
                {
                    (eo.Value as ChartVisual).Dump(depth + 1);
                }
                count++;
                if (count > 50)
                    break;
            }
        }
    }
}
