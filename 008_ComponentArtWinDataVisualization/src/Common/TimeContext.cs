/*
 * Settings of the calendar hierarchy (part 008's time model): which time units are in use
 * (Levels, a TimeUnit mask), the culture whose calendar and first day of the week the nodes
 * follow, and one TimeLevel per unit. LevelMap holds every unit, Root first and then from
 * Decade down to Microsecond, whatever Levels says; callers rely on that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class TimeContext
    {
        TimeUnit levels = TimeUnit.Year | TimeUnit.Quarter | TimeUnit.Month | TimeUnit.Day | TimeUnit.Hour | TimeUnit.Minute | TimeUnit.Second;
        CultureInfo culture;

        public TimeContext()
        {
            LevelMap = new Dictionary<TimeUnit, TimeLevel>();
            foreach (TimeUnit unit in AllUnits)
            {
                LevelMap.Add(unit, new TimeLevel(unit));
            }
        }

        /// <summary>
        /// Root followed by the units from coarsest to finest.
        /// </summary>
        internal static readonly TimeUnit[] AllUnits = new TimeUnit[]
        {
            TimeUnit.Root, TimeUnit.Decade, TimeUnit.Year, TimeUnit.Quarter, TimeUnit.Month, TimeUnit.Week,
            TimeUnit.Day, TimeUnit.Hour, TimeUnit.Minute, TimeUnit.Second, TimeUnit.Millisecond, TimeUnit.Microsecond
        };

        public Dictionary<TimeUnit, TimeLevel> LevelMap { get; private set; }

        /// <summary>
        /// The units used for the hierarchy. Setting it marks the levels as chosen by the user.
        /// </summary>
        public TimeUnit Levels
        {
            get { return levels; }
            set
            {
                levels = value;
                LevelsAreSetByUser = true;
            }
        }

        public bool LevelsAreSetByUser { get; private set; }

        /// <summary>
        /// The culture of the calendar; the current culture while none is set.
        /// </summary>
        public CultureInfo Culture
        {
            get { return culture ?? CultureInfo.CurrentCulture; }
            set { culture = value; }
        }

        /// <summary>
        /// The single units contained in the levels mask, from coarsest to finest.
        /// </summary>
        public TimeUnit[] GetBasicUnits(TimeUnit levels)
        {
            List<TimeUnit> units = new List<TimeUnit>();
            foreach (TimeUnit unit in AllUnits)
            {
                if ((unit & levels) != 0)
                {
                    units.Add(unit);
                }
            }
            return units.ToArray();
        }
    }
}
