using System;
using System.Windows;

namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Raised for each tick mark before it is drawn. Handlers may cancel, move, relabel or template
    /// the mark, but Value cannot be changed.
    /// </summary>
    public class SliderAxisBeforeTickMarkShown : EventArgs
    {
        /// <summary>
        /// The value of the tick mark
        /// </summary>
        public Object Value { get; private set; }

        /// <summary>
        /// Set to true to cancel display of the tick mark
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// The position of the tick mark. This property can be set 
        /// </summary>
        public SliderAxisTickMarkPositions TickMarkPosition { get; set; }

        /// <summary>
        /// The text to be shown along with the tick mark
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// The custom content that will caption the tick mark
        /// </summary>
        public DataTemplate TickMarkTemplate { get; set; }

        public SliderAxisBeforeTickMarkShown(Object value, SliderAxisTickMarkPositions tickmarkPosition, string displayText)
        {
            this.Cancel = false;
            this.Value = value;
            // Handlers start from no cancel and no template, and change only what they need.
            this.TickMarkTemplate = null;
            this.TickMarkPosition = tickmarkPosition;
            this.DisplayText = displayText;
        }
    }
}
