/*
 * Estimates per-hour client and hit rates from counts gathered over two-minute periods. Callers
 * increment the counters and periodically call GetCurrentStatisticsCalculator. Once a period has
 * passed, that call computes statistics and returns a fresh calculator seeded with them, so
 * callers must switch to the returned instance. The estimate blends this period's extrapolated
 * counts with the previous rates, which fade out as the period elapses.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading;
using EPiServer.Trace.Models;

namespace EPiServer.Trace.Silverlight.Models
{
    public class StatisticsCalculator
    {
        public const double SecondsPerHour = 3600;
        public const double PeriodLength = 120; //seconds
        readonly DateTime startTime;
        readonly SiteStatistics previousStatistics;
        protected static Func<DateTime> GetCurrentTime = () => DateTime.Now; //Replaceble for testing
        int clientsThisPeriod; 
        int hitsThisPeriod;
        double thisPeriodsProportionOfHour;

        public StatisticsCalculator(SiteStatistics previousStatistics)
        {
            startTime = GetCurrentTime();
            this.previousStatistics = previousStatistics;
            clientsThisPeriod = 0;
            hitsThisPeriod = 0;
            // Fraction of an hour one period covers: 120/3600 = 1/30, so 5 hits extrapolate to 150
            // per hour.
            thisPeriodsProportionOfHour = (PeriodLength/SecondsPerHour);
        }

        public void IncrementHits()
        {
            Interlocked.Increment(ref hitsThisPeriod);
        }

        public void IncrementClients()
        {
            Interlocked.Increment(ref clientsThisPeriod);
        }

        public StatisticsCalculator GetCurrentStatisticsCalculator()
        {
            if(startTime.AddSeconds(PeriodLength) < GetCurrentTime())
            {
                var stats = CalculateStatistics();
                return new StatisticsCalculator(stats);
            }
            return this;
        }

        public SiteStatistics CalculateStatistics()
        {
            var now = GetCurrentTime();
            // Weight of the previous rates falls from 1 at start to 0 at 120 seconds, giving 0.5
            // at 60 seconds. Past the period it goes negative, and the Max calls clamp the result
            // to 0.
            var proportionOfTotalTime = 1 - (( now.Subtract(startTime).TotalSeconds)/PeriodLength);
            var proporitionalPreviousClients = Math.Max(0, previousStatistics.ClientsPerHour*proportionOfTotalTime);
            var proportionalPreviousHits = Math.Max(0, previousStatistics.HitsPerHour * proportionOfTotalTime);
            
            var clientsPerHour = (int) ((clientsThisPeriod/thisPeriodsProportionOfHour) + proporitionalPreviousClients);
            var hitsPerHour = (int) ((hitsThisPeriod/ thisPeriodsProportionOfHour) + proportionalPreviousHits);

            return new SiteStatistics(clientsPerHour, hitsPerHour);
        }
    }
}
