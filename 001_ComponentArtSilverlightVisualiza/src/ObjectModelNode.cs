/*
 * Forms the chart's object model tree. Each node wraps one model object, the holder, owns a
 * ChartVisual for it, and records, through reflection, the parent property by which the parent's
 * holder refers to it. Linking a child hands it the chart's state, or NotSet when no Chart is
 * found above it. Removal tears a subtree down bottom-up, depending on that state: each qualifying
 * holder is unhooked from its parent object, its visuals are detached, and the node is unlinked
 * from the tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// A node of the chart object model tree that holds one object of the model.
    /// </summary>
    internal class ObjectModelNode
    {
        /// <summary>
        /// Constructs an ObjectModelNode.
        /// </summary>
        /// <param name="holder">Object holding the data for the new node.</param>
        internal ObjectModelNode(object holder)
        {
            // Each node gets its own empty ChartVisual, tagged with the holder for debug dumps.
            this.Visual = new ChartVisual();
            this.Visual.ObjectShown = holder;
            this.holder = holder;
        }

        internal void AddPropertyChild(ObjectModelNode childNode, string propertyName)
        {
            this.AddPropertyChild(childNode, propertyName, null);
        }
        /// <summary>
        /// defaultValue is what Remove writes back into the parent's property when this node is
        /// torn down.
        /// </summary>
        internal void AddPropertyChild(ObjectModelNode childNode, string propertyName, object defaultValue)
        {
            // The flag must be set before AddChild, because AddChild's replacement check reads it.
            childNode.isCollectionmember = false;
            this.AddChild(childNode, propertyName);
            childNode.defaultValue = defaultValue;
        }
        internal void AddCollectionPropertyChild(ObjectModelNode childNode, string collectionPropertyName)
        {
            // Collection members never replace siblings, so many children may share one collection
            // property name.
            childNode.isCollectionmember = true;
            this.AddChild(childNode, collectionPropertyName);
        }
        private void AddChild(ObjectModelNode childNode, string propertyName)
        {
            childNode.parentNode = this;
            if (this.children == null)
            {
                this.children = new System.Collections.ObjectModel.Collection<ObjectModelNode>();
            }
            else
            {
                // a non-collection child replaces the child already held for the same property name.
                if(!childNode.isCollectionmember)
                    for (int i = 0; i < this.children.Count; i++)
                    {
                        // The first existing child owned through the same property name is only
                        // removed from the list; Remove is not run on it.
                        if (this.children[i].ownerProperty.Name == propertyName)
                        {
                            this.children.RemoveAt(i);
                            break;
                        }
                    }
            }
            this.children.Add(childNode);
            // The property is looked up on the holder's runtime type among public and non-public
            // instance members. Remove later uses it to read the collection or to reset the value.
            childNode.ownerProperty = this.Holder.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (childNode.ownerProperty == null)
            {
                throw new System.Exception("Implementation error in ObjectModelNode.AddChild: property '" + this.Holder.GetType().Name + "." + propertyName + "' doesn't exist.");
            }

            // Walks up through the parent links just set. A tree not yet rooted at a Chart leaves
            // the child NotSet, and PropagateState fills that in when an ancestor is later added
            // under a chart.
            Chart chart = Chart;
            if (chart == null)
            {
                childNode.chartState = ChartState.NotSet;
            }
            else
            {
                childNode.PropagateState(chart.ChartState);
            }
        }
        /// <summary>
        /// Sets this node's state unconditionally, but descends only into children still NotSet, so
        /// subtrees that already have a state keep it.
        /// </summary>
        private void PropagateState(ChartState chartState)
        {
            this.chartState = chartState;
            if (this.children != null)
            {
                foreach (ObjectModelNode child in this.children)
                {
                    if (child.ChartState == ChartState.NotSet)
                    {
                        child.PropagateState(chartState);
                    }
                }
            }
        }

        internal void Remove()
        {
            // Loading is the default threshold for removal.
            this.Remove(ChartState.Loading);
        }

        internal void Remove(ChartState state)
        {
            if (this.children != null)
            {
                // The children are copied first, because each child's Remove takes itself out of
                // this.children, which would break the foreach.
                System.Collections.ObjectModel.Collection<ObjectModelNode> childrenCache = new Collection<ObjectModelNode>();
                foreach (ObjectModelNode child in this.children)
                {
                    childrenCache.Add(child);
                }

                foreach (ObjectModelNode child in childrenCache)
                {
                    // Descendants are processed before this node, each against the same threshold,
                    // so a child can be removed while this node stays.
                    child.Remove(state);
                }
            }

            // Uses the ChartState enum's order: only a node at or above the threshold is torn
            // down.
            if (this.ChartState >= state)
            {
                if (this.children != null)
                {
                    this.children.Clear();
                }

                // The parent's holder is the object whose ownerProperty refers to this holder.
                object instanceHolder = this.ParentNode != null ? this.ParentNode.Holder : null;
                if (this.ownerProperty != null && instanceHolder != null)
                {
                    if (this.isCollectionmember)
                    {
                        // A collection member is removed from the list that the property returns;
                        // a property value that is not an IList is left alone.
                        System.Collections.IList listholder = this.ownerProperty.GetValue(instanceHolder, null) as System.Collections.IList;
                        if (listholder != null)
                        {
                            listholder.Remove(this.Holder);
                        }
                    }
                    else
                    {
                        // A single-valued property is reset to defaultValue, which is null unless
                        // AddPropertyChild was given one.
                        this.ownerProperty.SetValue(instanceHolder, this.defaultValue, null);
                    }
                }

                if (this.Visual != null)
                {
                    this.Visual.Detach();
                }
                if (this.ParentNode != null)
                {
                    // The visual was already detached above. Delete drops it from the parent's
                    // visual by reference, and the node then unlinks itself from the parent's
                    // children.
                    this.ParentNode.Visual.Delete(this.Visual);
                    this.ParentNode.children.Remove(this);
                }
            }
        }

        /// <summary>
        /// The object that this node wraps.
        /// </summary>
        internal object Holder
        {
            get 
            {
                return this.holder;
            }
        }

        /// <summary>
        /// The parent node.
        /// </summary>
        internal ObjectModelNode ParentNode
        {
            get
            {
                return this.parentNode;
            }
        }

        internal ChartState ChartState
        {
            get
            {
                return this.chartState;
            }
        }

        internal Chart Chart
        {
            get
            {
                // Returns the nearest holder that is a Chart, going up from this node, or null
                // when no holder up the chain is a Chart.
                if (this.holder is Chart)
                {
                    return this.holder as Chart;
                }
                else
                {
                    if (this.ParentNode != null)
                    {
                        return this.ParentNode.Chart;
                    }
                }
                return null;
            }
        }

        internal ChartVisual Visual { get; set; }
        
        internal string Path
        {
            get
            {
                // The root, which has no owner property, reads "Chart". Every other node appends
                // its property name, with "[*]" for collection members. For example, a collection
                // member under property A of a root child held by B reads "Chart.B.A[*]".
                if (this.ownerProperty == null)
                {
                    return "Chart";
                }
                string str;
                if (this.isCollectionmember)
                {
                    str = this.ownerProperty.Name + "[*]";
                }
                else
                {
                    str = this.ownerProperty.Name;
                }
                if (this.ParentNode != null)
                {
                    return this.ParentNode.Path + "." + str;
                }
                else
                {
                    return "Chart." + str;
                }
            }
        }

        /// <summary>
        /// Writes one line per node to the debug output, indented two spaces per depth, and visits
        /// at most 51 children per level.
        /// </summary>
        internal void Dump(int depth)
        {
            string tab = "";
            for (int i = 0; i < depth; i++)
            {
                tab += "  ";
            }

            System.Diagnostics.Debug.WriteLine(tab + " Visual Shown: " + ((this.Visual == null || this.Visual.ObjectShown == null) ? "null" : this.Visual.ObjectShown.GetType().Name));
            if (this.children != null && this.children.Count > 0)
            {
                int count = 0;
                foreach (ObjectModelNode child in this.children)
                {
                    child.Dump(depth + 1);
                    if (++count > 50)
                    {
                        break;
                    }
                }
            }
        }

        private object holder; 
        private ObjectModelNode parentNode; 
        private System.Collections.ObjectModel.Collection<ObjectModelNode> children; 
        private PropertyInfo ownerProperty; // initialized in AddChild.
        private bool isCollectionmember;
        private object defaultValue;
        /// <summary>
        /// Nodes start as Loading; AddChild replaces this with NotSet or the chart's state.
        /// </summary>
        private ChartState chartState = ChartState.Loading;
    }
}
