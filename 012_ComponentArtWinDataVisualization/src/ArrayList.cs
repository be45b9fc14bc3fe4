/*
 * Empty public collection of untyped objects, built on Collection<object>.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class ArrayList : Collection<object>
    {
        public ArrayList()
        {
        }
    }
}
