/*
 * Keeps a named set of visual pieces, each a FrameworkElement or a nested ChartVisual, so one
 * model object can own a whole tree of elements. Add and the indexer put entries in. Remove,
 * Detach and the indexer's overwrite detach the old entries before they leave the dictionary, and
 * they recurse into nested ChartVisuals. ReplaceElements merges a freshly built visual into this
 * one: a same-named element is swapped in at its old Panel position, names that are gone are
 * detached, and new names are added. Delete drops an entry found by value and detaches nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// A collection of dynamic visual elements managed by the object model.
    /// </summary>
    internal class ChartVisual
    {
        /// <summary>
        /// Keys are names unique within this visual. Add only stores FrameworkElement or
        /// ChartVisual values, and the removal paths test for those two types, but the indexer
        /// setter accepts any object.
        /// </summary>
        private Dictionary<string, object> elements = new Dictionary<string, object>();

        public ChartVisual()
        {
        }

        /// <summary>
        /// Stores the element under the name "Child", so a later Add with "Child" on this instance
        /// throws from the dictionary.
        /// </summary>
        public ChartVisual(FrameworkElement visualElement)
        {
            this.Add("Child", visualElement);
        }

        public int Count
        {
            get 
            {
                return this.elements.Count;
            }
        }

        /// <summary>
        /// ObjectModelNode sets this to the model object the visual belongs to, and the node's Dump
        /// prints that object's type name.
        /// </summary>
        public object ObjectShown { get; set; } // for debugging

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the name already exists; use the indexer to
        /// overwrite an entry instead.
        /// </summary>
        public void Add(string name, FrameworkElement visualElement)
        {
            this.elements.Add(name, visualElement);
        }

        public void Add(string name, ChartVisual childChartVisual)
        {
            this.elements.Add(name, childChartVisual);
        }

        /// <summary>
        /// A missing key is ignored. A FrameworkElement is passed to Utils.Detach, and a nested
        /// ChartVisual detaches its whole subtree before the entry is dropped.
        /// </summary>
        public void Remove(string key)
        {
            object v = null;
            if (this.elements.TryGetValue(key, out v))
            {
                if (v is FrameworkElement)
                {
                    Utils.Detach(v as FrameworkElement);
                }
                else if (v is ChartVisual)
                {
                    (v as ChartVisual).Detach();
                }
                this.elements.Remove(key);
            }
        }

        /// <summary>
        /// Deletes a cVisual without knowing what its name is in self.
        /// </summary>
        /// <param name="cVisual"></param>
        public void Delete(ChartVisual cVisual)
        {
            // Matches with Equals on each stored value and keeps only the first matching key.
            // ObjectModelNode.Remove calls Detach on the visual before calling Delete.
            string name = null;
            foreach (KeyValuePair<string, object> pair in this.elements)
            {
                if (pair.Value.Equals(cVisual))
                {
                    name = pair.Key;
                    break;
                }
            }
            // The key is removed after the loop, because changing the dictionary inside the
            // foreach would invalidate its enumerator.
            if(name != null)
            {
                this.elements.Remove(name);
            }
        }

        /// <summary>
        /// Removes all top-level visual elements associated a ChartVisual from their parent containers.
        /// </summary>
        public void Detach()
        {
            // Returns at once when there is nothing to detach.
            if (this.elements == null || this.elements.Count == 0)
            {
                return;
            }

            // A FrameworkElement is taken out of its parent only when that parent is a Panel, but
            // Clear drops it from the dictionary either way. A nested ChartVisual detaches
            // recursively, so the whole tree empties.
            foreach (KeyValuePair<string, object> pair in this.elements)
            {
                FrameworkElement f = pair.Value as FrameworkElement;
                if (f != null)
                {
                    Panel p = f.Parent as Panel;
                    if (p != null)
                    {
                        p.Children.Remove(f);
                    }
                }
                else
                {
                    ChartVisual cv = pair.Value as ChartVisual;
                    cv.Detach();
                }
            }

            // Clearing after the loop keeps the enumeration valid; afterwards Count is 0.
            this.elements.Clear();
        }

        /// <summary>
        /// Move all the elements in newVisual to self.
        /// </summary>
        /// <param name="newVisual"></param>
        internal void ReplaceElements(ChartVisual newVisual)
        {
            // replace visual elements and remember the names replaced.
            System.Collections.ObjectModel.Collection<string> namesReplaced = new Collection<string>();
            // Works in three passes: same-named entries are swapped, entries that newVisual lacks
            // are removed, then newVisual's new names are added. Example: this holds {A, B} and
            // newVisual holds {A, C}; A is replaced in place, B is detached and removed, C is
            // added, ending with {A, C}.
            object v;
            foreach (KeyValuePair<string, object> pair in newVisual.elements)
            {
                if (this.elements.TryGetValue(pair.Key, out v))
                {
                    // A nested ChartVisual is merged recursively first; the outer entry is then
                    // overwritten with newVisual's object.
                    if (v is ChartVisual)
                    {
                        namesReplaced.Add(pair.Key);
                        (v as ChartVisual).ReplaceElements(pair.Value as ChartVisual);
                    }
                    else if (v is FrameworkElement)
                    {
                        namesReplaced.Add(pair.Key);
                        // Puts the new element at the old one's index in the parent Panel. The
                        // bool result is not checked, and the dictionary entry is overwritten
                        // either way.
                        this.Replace(v as FrameworkElement, pair.Value as FrameworkElement);
                    }
                    this.elements[pair.Key] = pair.Value;
                }
            }

            // The names are gathered first because Remove changes this.elements, which cannot be
            // modified while it is being enumerated.
            Collection<string> namesDeleted = new Collection<string>();
            foreach (KeyValuePair<string, object> pair in this.elements)
            {
                if (!namesReplaced.Contains(pair.Key))
                {
                    namesDeleted.Add(pair.Key);
                }
            }
            foreach (string s in namesDeleted)
            {
                this.Remove(s);
            }

            // add remaining visual elements.
            foreach (KeyValuePair<string, object> pair in newVisual.elements)
            {
                // After the deletion pass none of these keys remain in this visual, so Add cannot
                // hit a duplicate.
                if (!namesReplaced.Contains(pair.Key))
                {
                    this.elements.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Replace an element in a container.
        /// </summary>
        /// <param name="oldElement">The old element.</param>
        /// <param name="newElement">The new element.</param>
        /// <returns>true if successful.</returns>
        private bool Replace(FrameworkElement oldElement, FrameworkElement newElement)
        {
            // The same instance is already in place, so this counts as success and the Panel is
            // left unchanged.
            if (oldElement == newElement)
            {
                return true;
            }
            // Only a Panel parent is handled; any other parent, or none, returns false.
            Panel p = oldElement.Parent as Panel;
            if (p!=null)
            {
                UIElementCollection c = p.Children;
                int i = c.IndexOf(oldElement);
                if (i >= 0)
                {
                    // Removing and then inserting at the same index keeps the new element in the
                    // old one's slot, so its order among its siblings is preserved.
                    c.RemoveAt(i);
                    c.Insert(i, newElement);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets/gets a named element child of self.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal object this[string key]
        {
            // Returns null both for a missing key and for a stored null.
            get
            {
                object o = null;
                if (this.elements.TryGetValue(key, out o))
                {
                    return o;
                }
                return null;
            }
            set
            {
                object v = null;
                // An existing entry is detached before it is overwritten. Assigning the same
                // object again returns early, so the object is not detached from its own parent.
                if (this.elements.TryGetValue(key, out v))
                {
                    FrameworkElement f = v as FrameworkElement;
                    if (v == value)
                    {
                        return;
                    }
                    else if (v is ChartVisual)
                    {
                        (v as ChartVisual).Detach();
                    }
                    else
                    {
                        Utils.Detach(f);
                    }
                }
                // Adds the key when it is absent and overwrites it otherwise.
                this.elements[key] = value;
            }
        }

        /// <summary>
        /// Walks nested ChartVisuals depth-first.
        /// </summary>
        internal void Dump(int depth)
        {
            string tab = "";
            for (int i = 0; i < depth; i++)
            {
                tab += "  ";
            }
            int count = 0;
            foreach (KeyValuePair<string, object> pair in this.elements)
            {
                if(pair.Value is ChartVisual)
                    (pair.Value as ChartVisual).Dump(depth + 1);

                // The count is checked after each entry, so at most 51 entries are visited at each
                // level.
                if (++count > 50)
                {
                    break;
                }
            }
        }
    }
}
