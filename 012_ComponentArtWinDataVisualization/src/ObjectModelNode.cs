/*
 * Mirrors a chart's object graph as a tree of nodes. Each node wraps one object (the holder) and a
 * ChartVisual that shows it. A parent attaches a child under a named property of its own holder,
 * either as a single-valued property or as a member of a list property. The node records that
 * PropertyInfo, so removal can later restore the property to a default value or take the holder
 * out of the list. New children inherit the root's build state, and Remove tears a subtree down
 * bottom-up, limited to nodes at or past a given state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class ObjectModelNode
    {
        private object holder;
        private ObjectModelNode parentNode;
        private System.Collections.ObjectModel.Collection<ObjectModelNode> children;
        private PropertyInfo ownerProperty;
        private bool isCollectionmember;
        /// <summary>
        /// Written back to the parent's property when this non-collection node is removed; it stays
        /// null unless a value is given to AddPropertyChild.
        /// </summary>
        private object defaultValue;
        /// <summary>
        /// Starts at Loading and is overwritten from the root's state when the node is attached.
        /// </summary>
        private BuildState chartState = BuildState.Loading;

        /// <summary>
        /// Every node gets its own visual here, pointing at the same holder, so a node has one from
        /// construction on.
        /// </summary>
        internal ObjectModelNode(object holder)
        {
            Visual = new ChartVisual();
            Visual.ObjectShown = holder;
            this.holder = holder;
        }

        internal void AddPropertyChild(ObjectModelNode childNode, string propertyName)
        {
            AddPropertyChild(childNode, propertyName, null);
        }
        internal void AddPropertyChild(ObjectModelNode childNode, string propertyName, object defaultValue)
        {
            // The flag must be set before AddChild, which reads it to decide whether an existing
            // child for the same property is replaced.
            childNode.isCollectionmember = false;
            AddChild(childNode, propertyName);
            // Stored after attaching; Remove assigns it to the parent's property, so the default
            // null clears that property.
            childNode.defaultValue = defaultValue;
        }

        internal void AddCollectionPropertyChild(ObjectModelNode childNode, string collectionPropertyName)
        {
            childNode.isCollectionmember = true;
            AddChild(childNode, collectionPropertyName);
        }

        /// <summary>
        /// Links the child to this node and, unless propertyName is null, lists it and resolves the
        /// named property on this node's holder by reflection, public or not. With a null name the
        /// child only gets its parent link: it is not listed, has no ownerProperty, and Remove
        /// restores no property for it.
        /// </summary>
        private void AddChild(ObjectModelNode childNode, string propertyName)
        {
            childNode.parentNode = this;
            if (propertyName == null)
            {
                return;
            }
            if (children == null)
            {
                children = new System.Collections.ObjectModel.Collection<ObjectModelNode>();
            }
            else if (!childNode.isCollectionmember)
            {
                // A single-valued property holds one child at a time: the first earlier child
                // under the same property name is dropped from the list, without being Removed,
                // before the new one is added. A new collection member never triggers this.
                for (int i = 0; i < children.Count; i++)
                {
                    if (children[i].ownerProperty.Name == propertyName)
                    {
                        children.RemoveAt(i);
                        break;
                    }
                }
            }
            children.Add(childNode);
            childNode.ownerProperty = Holder.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (childNode.ownerProperty == null)
            {
                Utils.ExceptionHandler(this, new Exception("Implementation error in ObjectModelNode.AddChild: property '" + Holder.GetType().Name + "." + propertyName + "' doesn't exist."));
            }

            // The new subtree takes on the root's current state, so a child attached after the
            // chart has moved on does not stay at Loading.
            childNode.PropagateState(RootState());
        }

        /// <summary>
        /// Sets this node's state, then recurses only into children still at Loading; a child that
        /// has already reached another state keeps it, along with its own subtree.
        /// </summary>
        private void PropagateState(BuildState chartState)
        {
            this.chartState = chartState;
            if (children != null)
            {
                foreach (ObjectModelNode child in children)
                {
                    if (child.BuildState == BuildState.Loading)
                    {
                        child.PropagateState(chartState);
                    }
                }
            }
        }

        internal void Remove()
        {
            Remove(BuildState.Loading);
        }

        /// <summary>
        /// Removes descendants first, each against the same threshold, then tears this node down
        /// only if its own state is at or above that threshold. If this node is torn down,
        /// children.Clear also drops any child that stayed because it was below the threshold.
        /// </summary>
        internal void Remove(BuildState state)
        {
            if (children != null)
            {
                // Iterates over a copy because each child's Remove takes itself out of
                // this.children, and changing the live collection while enumerating it would
                // throw.
                System.Collections.ObjectModel.Collection<ObjectModelNode> cs = new System.Collections.ObjectModel.Collection<ObjectModelNode>();
                foreach (ObjectModelNode child in children)
                {
                    cs.Add(child);
                }
                foreach (ObjectModelNode child in cs)
                {
                    child.Remove(state);
                }
            }

            if (this.BuildState >= state)
            {

                // remove children from list

                if (children != null)
                {
                    children.Clear();
                }

                // Restore owner property

                object parentHolder = ParentNode != null ? ParentNode.Holder : null;
                // A collection member is taken out of the parent's list by reference; a property
                // child gets its defaultValue written back to the parent's property.
                if (ownerProperty != null && parentHolder != null)
                {
                    if (isCollectionmember == true)
                    {
                        System.Collections.IList collection = ownerProperty.GetValue(parentHolder, null) as System.Collections.IList;
                        if (collection != null)
                        {
                            collection.Remove(Holder);
                        }
                    }
                    else
                    {
                        ownerProperty.SetValue(parentHolder, defaultValue, null);
                    }
                }

                // Remove our visual

                if (Visual != null)
                {
                    Visual.Detach();
                }

                // Remove self from parent 

                if (ParentNode != null)
                {
                    // The visual is both detached and deleted from the parent's visual, and the
                    // node is unlinked from the parent's children; parentNode itself stays set.
                    ParentNode.Visual.Delete(Visual);
                    ParentNode.children.Remove(this);
                }
            }
        }

        internal object Holder
        {
            get
            {
                return holder;
            }
        }
        internal ObjectModelNode ParentNode
        {
            get
            {
                return parentNode;
            }
        }
        internal BuildState BuildState
        {
            get
            {
                return chartState;
            }
            set
            {
                chartState = value;
            }
        }

        /// <summary>
        /// Follows parent links recursively up to the top; the self-parent check stops only the
        /// one-step cycle.
        /// </summary>
        internal ObjectModelNode RootNode()
        {
            if (ParentNode != null && ParentNode != this)
            {
                return ParentNode.RootNode();
            }
            return this;
        }
        private BuildState RootState()
        {
            return RootNode().BuildState;
        }

        internal ChartVisual Visual { get; set; }

        /// <summary>
        /// Builds a readable path from owner property names. The root, with no ownerProperty, gives
        /// "Chart", and each collection member adds "[*]" instead of an index. For example, a node
        /// listed under Items of a node held in property Area of the root reads
        /// "Chart.Area.Items[*]".
        /// </summary>
        internal string Path
        {

            get
            {
                if (ownerProperty == null)
                {
                    return "Chart";
                }
                string propertyName;

                if (isCollectionmember)
                {
                    propertyName = ownerProperty.Name + "[*]";
                }
                else
                {
                    propertyName = ownerProperty.Name;
                }

                if (ParentNode != null)
                {
                    return ParentNode.Path + "." + propertyName;
                }
                else
                {
                    return "Chart." + propertyName;
                }
            }
        }
        /// <summary>
        /// Recurses depth-first into the children, and at each level returns after the 51st child.
        /// </summary>
        internal void Dump(int depth)
        {
            string s = "";
            for (int i = 0; i < depth; i++)
            {
                s = s + "  ";
            }

            s = s + " Visual Shown: " + ((Visual == null || Visual.ObjectShown == null) ? "null" : Visual.ObjectShown.GetType().Name);
            System.Diagnostics.Debug.WriteLine(s);
            if (children != null && children.Count > 0)
            {
                int i = 0;
                foreach (ObjectModelNode child in children)
                {
                    child.Dump(depth + 1);
                    i++;
                    if (i > 50)
                    {
                        return;
                    }
                }

            }

        }
    }
}
