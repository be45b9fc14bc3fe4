/*
 * Marks a class as one whose settings may be copied to a new instance, and a property with how its
 * value is carried over: copied as it is, or, for a freezable such as a brush, frozen and shared.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public enum CloneAction
    {
        Copy,
        ConvertToSharedFreezable
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class CloneableAttribute : Attribute
    {
        public CloneableAttribute()
            : this(CloneAction.Copy)
        {
        }

        public CloneableAttribute(CloneAction action)
        {
            Action = action;
        }

        public CloneAction Action { get; private set; }
    }
}
