/*
 * Fills a date-time coordinate list for an axis in one of three modes. Each mode clears the
 * collection first, then steps with NextDate from a date aligned to DateLevel. The range comes
 * from this list's own MinValue and MaxValue when set, otherwise from the dimension.
 */
using System;

// Part 001: older members of DateTimeCoordinates that the built DateTimeCoordinates.cs replaces:
// the old ComputeListItems and the list builders it called, which filled the collection itself.
// This file stays out of the build (old API nothing calls); the built classes are in DateTimeCoordinates.cs.
namespace ComponentArt.Silverlight.Visualization.Charting
{
    public class DateTimeCoordinates : Coordinates
    {
        /// <summary>
        /// DisplayValues takes priority over Step, and a Step of 0 means every date is listed.
        /// </summary>
        internal override void ComputeListItems(string formattingString, DataDimension dimension)
        {
            this.dim = dimension as DataDimensionDateTime;

            this.minDate = (DateTime)(this.MinValue != null ? this.MinValue : dimension.MinValue);
            this.maxDate = (DateTime)(this.MaxValue != null ? this.MaxValue : dimension.MaxValue);

            if (this.DisplayValues != null)
            {
                this.ComputeUsingDisplayValues(formattingString);
            }
            else if (this.Step != 0)
            {
                this.ComputeUsingStepValues(formattingString);
            }
            else
            {
                this.ComputeUsingAllPoints(formattingString);
            }
        }

        private void ComputeUsingAllPoints(string formattingString)
        {
            this.Clear();
            DateTime date = LevelDateTime(this.minDate, this.DateLevel);
            for (; date < this.maxDate; date = NextDate(date, this.DateLevel))
            {
                this.Add(new Coordinate(date, this.dim, formattingString));
            }
            // The loop stops at the first date not before maxDate, and that date is still added,
            // so the list ends at or past maxDate.
            this.Add(new Coordinate(date, this.dim, formattingString));
        }

        private void ComputeUsingStepValues(string formattingString)
        {
            this.Clear();
            // Keeps dates whose LevelValue is a multiple of the step, ignoring its sign; with step
            // 3 and values 0 to 11 it keeps 0, 3, 6 and 9. No date at or past maxDate is added
            // here.
            int step = Math.Abs(this.Step);
            for (DateTime date = LevelDateTime(this.minDate, this.DateLevel); date < this.maxDate; date = NextDate(date, this.DateLevel))
            {
                int v = LevelValue(date, this.DateLevel);
                if (v % step == 0)
                {
                    this.Add(new Coordinate(date, this.dim, formattingString));
                }
            }
        }

        private void ComputeUsingDisplayValues(string formattingString)
        {
            this.Clear();

            int[] vals = this.GetIntList(this.DisplayValues);
            DateTime date = GetInitialFromList(this.minDate, vals);

            // The first date is examined before any range check, and dates equal to maxDate are
            // still included.
            do
            {
                int v = LevelValue(date, this.DateLevel);
                for (int i = 0; i < vals.Length; i++)
                {
                    if (v == vals[i])
                    {
                        this.Add(new Coordinate(date, this.dim, formattingString));
                        break;
                    }
                }
                date = NextDate(date, this.DateLevel);
            } while (date <= this.maxDate);
        }
    }
}
