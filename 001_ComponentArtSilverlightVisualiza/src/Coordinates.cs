/*
 * Keeps an axis's coordinates as a list and gives them an object model node whose holder is this
 * list. The base ComputeListItems only prunes: it drops each coordinate whose centre falls outside
 * the MinValue to MaxValue range. Subclasses override it to build the list from their own
 * parameters. ComputeLogicalValues instead places each coordinate at its single logical point.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Represents a collection of coordinates belonging to an axis.
    /// </summary>
    public class Coordinates : List<Coordinate>
    { 
        private ObjectModelNode objectModelNode;

        public Coordinates()
        {
            this.objectModelNode = new ObjectModelNode(this);
        }

        /// <summary>
        /// Represents the node of the object model that corresponds to this Coordinates.
        /// </summary>
        internal ObjectModelNode ObjectModelNode
        {
            get
            {
                return this.objectModelNode;
            }
        }

        internal object MinValue { get; set; }

        internal object MaxValue { get; set; }

        internal virtual void ComputeListItems(string formattingString, DataDimension dimension)
        {
            // A null bound becomes the widest possible double, so that side never prunes anything.
            double min = this.MinValue == null ? double.MinValue :  dimension.LogicalMin(this.MinValue);
            double max = this.MaxValue == null ? double.MaxValue :  dimension.LogicalMax(this.MaxValue);

            // Each pass recomputes the centres up to the first coordinate out of range and removes
            // it, then starts again until a pass finds none. Restarting avoids shifted indexes
            // after RemoveAt. Example: range 0..10 with centres 5, 12, 8 removes 12 and leaves 5
            // and 8.
            while (true)
            {
                int i = 0;
                for (; i < this.Count; i++)
                {
                    this[i].LogicalValue = 0.5 * (dimension.LogicalMin(this[i].Value) + dimension.LogicalMax(this[i].Value));
                    if (this[i].LogicalValue < min || this[i].LogicalValue > max)
                    {
                        break;
                    }
                }
                if (i >= this.Count)
                {
                    break;
                }
                this.RemoveAt(i);
            }
        }

        internal virtual void ComputeLogicalValues(DataDimension dim)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Places each coordinate at the dimension's single logical point for its value.
                this[i].LogicalValue = dim.Logical(this[i].Value);
            }
        }
    }
}
