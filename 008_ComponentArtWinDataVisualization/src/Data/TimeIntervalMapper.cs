/*
 * Maps any date to the interval of the table's own time granularity that contains it. CreateData
 * asks the table for its data time range and input time unit, takes the matching level from the
 * TimeContext, and stores the boundaries of that level's nodes across the range in the dates
 * array. GetTimeRange estimates an index from where the date falls between the first and last
 * boundary, corrects it by stepping, and returns the bracketing pair of boundaries, which are
 * assumed to be ascending. Setting TimeContext rebuilds the boundaries.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Class to map any date to time intervals based on time levels.
    /// </summary>
    public class TimeIntervalMapper
    {
        GenericTable table;
        

        /// <summary>
        /// Creates an instance of the TimeIntervalMapper class that converts DateTime values of the given table.
        /// </summary>
        /// <param name="table">The generic table that has the date-time values.</param>
        public TimeIntervalMapper(GenericTable table)
        {
            this.table = table;
            // The timeContext field initializer has already run by this point, so CreateData sees
            // a default context.
            CreateData();
        }

        /// <summary>
        /// Gets or sets the time context used to create time levels of the <see cref="TimeIntervalMapper"/>.
        /// <para>
        /// Time context is required to detect the correct level of the date time values of the given table so that correct intervals are caluclated.
        /// </para>
        /// </summary>
        public TimeContext TimeContext 
        {
            get 
            {
                return timeContext;
            }

            set 
            {
                timeContext = value; 
                // Changing the context can change the level and therefore every boundary, so they
                // are rebuilt at once.
                CreateData();
            }
        }


        TimeContext timeContext = new TimeContext();
        TimeRange inputTimeRange;
        /// <summary>
        /// Node i's start is dates[i] and the final entry is the last node's end, so n nodes give n
        /// + 1 boundaries.
        /// </summary>
        DateTime[] dates;

        private void CreateData()
        {            
            inputTimeRange = table.GetDataTimeRange();
            var inputLevel = timeContext.LevelMap[table.GetInputDataTimeUnit(TimeContext)];

            TimeNode[] nodes = inputLevel.GetNodes(TimeContext,
                inputTimeRange.Start, inputTimeRange.End.AddSeconds(1));

            int nCount = nodes.Length + 1;
            dates = new DateTime[nCount];
            
            for (int i = 0; i < nCount - 1; i++)
            {
                dates[i] = nodes[i].Start;
            }

            // If the level yields no nodes, this index is -1 and the access throws.
            dates[nCount - 1] = nodes[nodes.Length - 1].End;
        }

        /// <summary>
        /// Gets the time range in which the given date is.
        /// </summary>
        /// <param name="date">The date that is queried in time range format.</param>
        /// <returns>The time range in which the given date is.</returns>
        public TimeRange GetTimeRange(DateTime date) 
        {
            int count = dates.Length - 1;
            // With boundaries at day 0, 10 and 30 (count 2), a date at day 12 gives ratio 0.4 and
            // i = 0; the forward loop then moves to i = 1 and returns the interval from day 10 to
            // day 30.
            double ratio = 
                (date - dates[0]).TotalDays / (dates[count] - dates[0]).TotalDays;

            int i = (int)(count * ratio);

            // Dates before the first boundary, or at or after the last one (ratio 1 gives i =
            // count), lie outside every interval and return null.
            if (i < 0 || i>= count)
                return null;

            // The linear estimate assumes evenly spaced boundaries; these two loops correct it
            // when intervals differ in length, as months do.
            while (date < dates[i])
            {
                if (i == 0) return null;
                i--;
            }

            while (date >= dates[i + 1])
            {
                i++;
                if (i >= count) return null;
            }

            // After the loops the date must lie in the half-open interval from dates[i] to dates[i
            // + 1].
            if (!( (dates[i] <= date) && (date < dates[i + 1])))
                throw new Exception("Implementation: TimeIntervalMapper - the range criteria (dates[x] <= date && date<dates[x+1]) not valid.");

            
            return new TimeRange(dates[i], dates[i + 1]); 
        }
        
    }
}
