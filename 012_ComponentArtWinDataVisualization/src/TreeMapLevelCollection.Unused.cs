/*
 * Keeps the ordered list of levels, where position n holds the settings for nesting level n+1.
 * Every insertion and removal is mirrored into the owning tree map's LevelMembersContainer, so
 * each level is also a child element of that container.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// TreeMapCollectionLevel is a collection of TreeMapLevel members.
    /// Index 0 specifies the level attributes for the first nesting level.
    /// Index 1 specifies the level attributes for the second nesting level.
    /// </summary>
    public class TreeMapLevelCollection : ObservableCollection<TreeMapLevel>
    {
        internal TreeMap TreeMap { get; set; }

        /// <summary>
        /// Handles an item insertion.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, TreeMapLevel item)
        {
            base.InsertItem(index, item);
            // TreeMap must be assigned before any level is added; otherwise this line throws a
            // NullReferenceException.
            TreeMap.LevelMembersContainer.Children.Add(item);
        }

        /// <summary>
        /// Handles an item removal.
        /// </summary>
        /// <param name="index">The index.</param>
        protected override void RemoveItem(int index)
        {
            // The item is fetched and detached from the container before the base removal, while
            // this[index] still refers to it.
            TreeMapLevel l = this[index];
            TreeMap.LevelMembersContainer.Children.Remove(l);
            base.RemoveItem(index);
        }

        /// <summary>
        /// Handles an item replacement.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void SetItem(int index, TreeMapLevel item)
        {
            TreeMap.LevelMembersContainer.Children.Remove(this[index]);
            base.SetItem(index, item);
            TreeMap.LevelMembersContainer.Children.Add(item);
        }

        /// <summary>
        /// Handles clearing the collection.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (TreeMapLevel l in this)
                TreeMap.LevelMembersContainer.Children.Remove(l);
            base.ClearItems();
        }
    }
}
