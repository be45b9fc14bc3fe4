/*
 * Flags enum selecting which manipulation components are handled; each mode is one bit, so modes
 * combine with OR and are tested with a mask or HasFlag. Pan is both translations; Select is a bit
 * of its own.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Input
{
    [Flags]
    public enum ManipulationModes
    {
        None = 0x0000,
        TranslateX = 0x0001,
        TranslateY = 0x0002,
        TranslateRailsX = 0x0004,
        TranslateRailsY = 0x0008,
        /// <summary>
        /// The Rotate flag determines whether a customer manipulation Rotate wants to consume a given 
        /// manipulation. If set, the customer manipulation object wants that given manipulation to be 
        /// consumed by it and the Rotate component of the manipulation should be communicated back.
        /// </summary>
        Rotate = 0x0010,        
        /// <summary>
        /// If the Scale flag is set, a customer manipulation wants to consume a scale manipulation.
        /// </summary>
        Scale = 0x0020,
        /// <summary>
        /// If set, User interaction feedback animation will be applied and the manipulation will 
        /// continue on to the object’s parent.
        /// </summary>
        TranslateInertia = 0x0040,
        /// <summary>
        /// RotateInertia 0x0080 sits between TranslateInertia 0x0040 and ScaleInertia 0x0100,
        /// keeping one bit per mode.
        /// </summary>
        RotateInertia = 0x0080,
        /// <summary>
        /// If set, User interaction feedback animation will be applied until an object boundary and manipulation will 
        /// continue on the object’s parent when no further scale is possible.
        /// </summary>
        ScaleInertia = 0x0100,
        Pan = TranslateX | TranslateY,
        Select = 0x0200,
        /// <summary>
        /// All sets the sixteen low bits, covering every mode from 0x0001 to 0x0100. Example:
        /// TranslateX | Scale is 0x0021, and All &amp; 0x0021 equals 0x0021.
        /// </summary>
        All = 0xFFFF
    }
}
