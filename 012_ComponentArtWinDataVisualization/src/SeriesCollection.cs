/*
 * Observable list of chart series that adds a count of the visible series and a lookup by Id.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class SeriesCollection : ObservableCollection<SeriesBase>
    {
        internal int VisibleCount 
        {
            get
            {
                int i = 0; 
                foreach(SeriesBase s in this)
                    if(s.Visible) i++;
                return i;
            }
        }

        /// <summary>
        /// Linear search returning the first series whose Id equals seriesId, or null when none
        /// matches.
        /// </summary>
        public SeriesBase this[string seriesId]
        {
            get
            {
                foreach(SeriesBase s in this)
                    if(s.Id==seriesId)
                        return s;
                return null;
            }
        }
    }
}
