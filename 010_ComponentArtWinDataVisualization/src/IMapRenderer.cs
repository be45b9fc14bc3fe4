/*
 * Contract through which a map renderer hands out the bubble elements it created, as a list of WPF
 * framework elements.
 */
using System.Collections.Generic;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    public interface IMapRenderer
    {
        /// <summary>
        /// Returns the bubble elements created by the renderer.
        /// </summary>
        /// <returns>
        /// A renderer's collection of bubbles.
        /// </returns> 
        List<FrameworkElement> GetBubbleElements();
    }
}
