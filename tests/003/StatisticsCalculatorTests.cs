/*
 * Drives StatisticsCalculator with a clock the test sets: ten clients and ten hits are counted at
 * one instant on top of a seed of 100 and 200 an hour, then the clock is moved inside or past the
 * calculator's period and the hourly rates are checked.
 */
using System;
using EPiServer.Trace.Models;
using EPiServer.Trace.Silverlight.Models;
using Xunit;

namespace Tests.P003
{
    public class StatisticsCalculatorTests
    {
        // Reaches the calculator's replaceable clock.
        private class Clock : StatisticsCalculator
        {
            /// <summary>
            /// The constructor never runs; the subclass only gives a static setter access to the
            /// static GetCurrentTime, which stays set for later tests too.
            /// </summary>
            private Clock() : base(null) { }

            public static DateTime Now
            {
                set { GetCurrentTime = () => value; }
            }
        }

        private static readonly DateTime Start = new DateTime(2020, 1, 1, 12, 0, 0);

        private static StatisticsCalculator TenClientsAndHits()
        {
            Clock.Now = Start;
            var calculator = new StatisticsCalculator(new SiteStatistics(100, 200));
            for (var i = 0; i < 10; i++)
            {
                calculator.IncrementClients();
                calculator.IncrementHits();
            }
            return calculator;
        }

        [Fact]
        public void CalculateStatistics_FadesThePreviousEstimateWithinThePeriod()
        {
            var calculator = TenClientsAndHits();
            Clock.Now = Start.AddSeconds(30);

            Assert.Same(calculator, calculator.GetCurrentStatisticsCalculator());
            var stats = calculator.CalculateStatistics();
            // The expected rates equal three quarters of the seed plus a quarter of the 1200 an
            // hour that ten counts in 30 seconds make: 75 + 300 = 375 and 150 + 300 = 450.
            Assert.Equal(375, stats.ClientsPerHour);
            Assert.Equal(450, stats.HitsPerHour);
        }

        [Fact]
        public void GetCurrentStatisticsCalculator_AfterThePeriodStartsANewOneSeededWithTheEstimate()
        {
            var calculator = TenClientsAndHits();
            Clock.Now = Start.AddSeconds(150);

            var next = calculator.GetCurrentStatisticsCalculator();

            Assert.NotSame(calculator, next);
            var stats = next.CalculateStatistics();
            // Equal rates for clients and hits show the differing seeds of 100 and 200 no longer
            // weigh in; 300 is ten counts per two minutes scaled to an hour.
            Assert.Equal(300, stats.ClientsPerHour);
            Assert.Equal(300, stats.HitsPerHour);
        }
    }
}
