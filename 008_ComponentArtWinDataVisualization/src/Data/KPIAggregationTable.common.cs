/*
 * KPI operations with explicit values, Add 0 through Max 6.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    public enum KPIOperation
    {
        Add = 0,
        Sub = 1,
        Mul = 2,
        Div = 3,
        DeltaPerc = 4,
        Min = 5,
        Max = 6
    }
}
