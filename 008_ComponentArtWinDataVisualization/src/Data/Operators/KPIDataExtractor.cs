/*
 * Fixes the calculation script to assign InputTable.KPIData to the KPIData output variable.
 */
using System.Windows;
namespace ComponentArt.Win.DataVisualization.Data.Operators {
    public class KPIDataExtractor: CalcOperatorWithSource {
        public KPIDataExtractor() {
            ActualSource = "KPIData = InputTable.KPIData";
        }
    }
}
