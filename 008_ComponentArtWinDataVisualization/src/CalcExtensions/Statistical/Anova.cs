/*
 * Result record for the one-way analysis of variance operator. It holds the correction term, the
 * sums of squares, degrees of freedom, mean squares and F, all stored as doubles and filled in by
 * that operator.
 */
using System.Security;
namespace ComponentArt.Win.DataVisualization.CalcExtensions.Statistical
{
    [SecuritySafeCritical]
    public class Anova
    {
        [SecuritySafeCritical]
        public Anova()
        {
        }

        public double CorrectionMean { get; set; }
        public double SumSquaresError { get; set; }
        public double SumSquaresTotal { get; set; }
        public double SumSquaresTreatments { get; set; }
        public double DegreesFreedomError { get; set; }
        public double DegreesFreedomTotal { get; set; }
        public double DegreesFreedomTreatments { get; set; }
        public double MeanSquareTreatments { get; set; }
        public double MeanSquareError { get; set; }
        /// <summary>
        /// Ratio of MeanSquareTreatments to MeanSquareError.
        /// </summary>
        public double F { get; set; }
    }
}
