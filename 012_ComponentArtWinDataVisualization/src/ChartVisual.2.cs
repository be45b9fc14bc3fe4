/*
 * Keeps a chart's rendered pieces as a string-keyed map whose values are WPF elements or nested
 * ChartVisual trees, so a redraw can swap pieces by name instead of rebuilding the whole panel.
 * Add, Remove and the indexer setter detach whatever they displace. Detach recursively pulls every
 * element out of its Panel and empties the map. ReplaceElements merges a freshly built tree into
 * this one. Where the same key holds the same kind of value, an element is swapped in place at its
 * old child index, and the rest is removed or appended.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;
namespace ComponentArt.Win.DataVisualization.Charting
{
    class ChartVisual
    {
        /// <summary>
        /// Values are either FrameworkElement or ChartVisual; every method here branches on those
        /// two types. Any other value is stored and left alone.
        /// </summary>
        private Dictionary<string, object> elements = new Dictionary<string, object>();

        public ChartVisual()
        {
        }

        /// <summary>
        /// Wraps a single element under the key "Child".
        /// </summary>
        public ChartVisual(FrameworkElement visualElement)
        {
            Add("Child", visualElement);
        }

        public int Count { get { return elements.Count; } }

        public object ObjectShown { get; set; }             // The data object shown by the visual; for debugging only

        /// <summary>
        /// Re-adding under an existing name detaches the previous element or nested visual first.
        /// </summary>
        public void Add(string name, FrameworkElement visualElement)
        {
            object prevObj;
            // When the name is already used, the displaced element leaves its Panel, or the
            // displaced nested visual detaches all of its own elements, before the new value takes
            // the slot.
            if (elements.TryGetValue(name, out prevObj))
            {
                if (prevObj is ChartVisual)
                    (prevObj as ChartVisual).Detach();
                else
                    Utils.Detach(prevObj as FrameworkElement);
                elements[name] = visualElement;
            }
            else
                elements.Add(name, visualElement);
        }

        public void Add(string name, ChartVisual childChartVisual)
        {
            object prevObj;
            // Remove detaches the old value first. Passing null therefore just clears the name,
            // because nothing is re-added.
            if (elements.TryGetValue(name, out prevObj))
                Remove(name);
            if (childChartVisual != null)
                elements.Add(name, childChartVisual);
        }

        public void Remove(string key)
        {
            object obj = null;
            if (elements.TryGetValue(key, out obj))
            {
                // Detaching before dropping the key keeps no orphaned element in the visual tree.
                if (obj is FrameworkElement)
                    Utils.Detach(obj as FrameworkElement);
                else if (obj is ChartVisual)
                    (obj as ChartVisual).Detach();
                elements.Remove(key);
            }
        }

        /// <summary>
        /// Matches by value, not by key, and drops only the first match. Unlike Remove, it does not
        /// detach the visual's elements.
        /// </summary>
        public void Delete(ChartVisual cVisual)
        {
            string key = null;
            foreach (KeyValuePair<string, object> val in elements)
            {
                if (object.Equals(val.Value, cVisual))
                {
                    key = val.Key;
                    break;
                }
            }
            if (key != null)
                elements.Remove(key);
        }

        public void Detach()
        {
            // Elements are only taken out of a parent that is a Panel. Ones hosted elsewhere stay
            // attached but are still dropped from the map.
            if (elements == null || elements.Count == 0)
                return;

            foreach (var ch in elements)
            {
                FrameworkElement fEl = ch.Value as FrameworkElement;
                if (fEl != null)
                {
                    Panel pnl = fEl.Parent as Panel;
                    if (pnl != null)
                        pnl.Children.Remove(fEl);
                }
                else
                {
                    ChartVisual cVis = ch.Value as ChartVisual;
                    if (cVis != null)
                        cVis.Detach();
                }
            }
            // Clearing leaves Count at 0, so a second Detach returns at once.
            elements.Clear();
        }

        /// <summary>
        /// Calling it with itself returns early; otherwise the removal pass below would detach
        /// everything the new visual should keep.
        /// </summary>
        internal void ReplaceElements(ChartVisual newVisual)
        {
            if (newVisual == this)
                return;

            // Collects keys present in both trees with matching kinds. For example, if "Line"
            // holds an element in both trees, it is swapped in place; if "Labels" is a ChartVisual
            // here but an element in the new tree, it is not recorded, so the old value is removed
            // and the new one appended.
            Collection<string> modifiedElements = new Collection<string>();
            foreach (var newElement in newVisual.elements)
            {
                object oldElement;
                if (elements.TryGetValue(newElement.Key, out oldElement))
                {
                    if (oldElement is ChartVisual && newElement.Value is ChartVisual)
                    {
                        modifiedElements.Add(newElement.Key);
                        (oldElement as ChartVisual).ReplaceElements(newElement.Value as ChartVisual);
                    }
                    else if (oldElement is FrameworkElement && newElement.Value is FrameworkElement)
                    {
                        modifiedElements.Add(newElement.Key);
                        Replace(oldElement as FrameworkElement, newElement.Value as FrameworkElement);
                    }
                    // The stored value is updated only after the in-place swap or the recursive
                    // merge, so the map points at the new object.
                    if (modifiedElements.Contains(newElement.Key))
                        elements[newElement.Key] = newElement.Value;
                }
            }

            // Keys are gathered first and removed afterwards, because Remove cannot run while the
            // dictionary is being enumerated.
            Collection<string> elementsToRemove = new Collection<string>();
            foreach (KeyValuePair<string, object> ch in elements)
            {
                if (!modifiedElements.Contains(ch.Key))
                    elementsToRemove.Add(ch.Key);
            }
            foreach (string key in elementsToRemove)
            {
                Remove(key);
            }

            // New-only and mismatched keys are added last. Their old entries were already removed,
            // so Add finds no duplicate.
            foreach (KeyValuePair<string, object> ch in newVisual.elements)
            {
                if (!modifiedElements.Contains(ch.Key))
                    elements.Add(ch.Key, ch.Value);
            }
        }

        /// <summary>
        /// Removing and inserting at the same index keeps the element's z-order among its siblings.
        /// If the old element has no Panel parent, or is not found among its parent's children,
        /// nothing is inserted and the method returns false.
        /// </summary>
        private bool Replace(FrameworkElement oldElement, FrameworkElement newElement)
        {
            if (oldElement == newElement)
                return true;
            Panel oldParent = oldElement.Parent as Panel;
            if (oldParent != null)
            {
                UIElementCollection oldCollection = oldParent.Children;
                int index = oldCollection.IndexOf(oldElement);
                if (index >= 0)
                {
                    oldCollection.RemoveAt(index);
                    oldCollection.Insert(index, newElement);
                    return true;
                }
            }
            return false;
        }

        internal object this[string key]
        {
            get
            {
                // A missing key reads as null rather than throwing.
                object value = null;
                if (elements.TryGetValue(key, out value))
                    return value;
                else
                    return null;
            }
            set
            {
                object prevObj = null;
                if (elements.TryGetValue(key, out prevObj))
                {
                    FrameworkElement fe = prevObj as FrameworkElement;
                    // Assigning the value already stored returns before the detach step.
                    // Otherwise, re-setting an element would pull it out of its own panel.
                    if (prevObj == value)
                        return;
                    if (prevObj is ChartVisual)
                        (prevObj as ChartVisual).Detach();
                    else
                        Utils.Detach(fe);
                    elements[key] = value;
                }
                else
                    elements.Add(key, value);
            }
        }

        /// <summary>
        /// Recurses into nested visuals with depth + 1.
        /// </summary>
        internal void Dump(int depth)
        {
            string spaces = "";
            for (int i = 0; i < depth; i++)
                spaces += "  ";
            int n = 0;
            foreach (KeyValuePair<string, object> ch in elements)
            {
                ChartVisual cch = ch.Value as ChartVisual;
                if (cch != null)
                    cch.Dump(depth + 1);
                n++;
                // Stops after the 51st entry at each level.
                if (n > 50)
                    break;
            }
        }
    }
}
