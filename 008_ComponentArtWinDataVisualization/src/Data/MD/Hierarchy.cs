/*
 * One hierarchy of a dimension: its names, display folder, default member, origin and levels in
 * level-number order.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    /// <summary>
    /// Implements IUniqueMember, so a hierarchy can be placed among an axis's AxisHierarchies.
    /// </summary>
    public class Hierarchy : IUniqueMember
    {
        public Hierarchy()
        {
            // The list is created once and its setter is private, so whoever builds the cube fills
            // this same list.
            this.Levels = new List<Level>();
        }

        public string Name
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }

        public string UniqueName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string DisplayFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a string, the member name the server reports, not as a Member object.
        /// </summary>
        public string DefaultMember
        {
            get;
            set;
        }

        public HierarchyOrigin HierarchyOrigin
        {
            get;
            set;
        }

        public List<Level> Levels
        {
            get;
            private set;
        }
    }
}
