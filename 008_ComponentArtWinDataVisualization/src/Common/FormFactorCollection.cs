/*
 * Observable collection of FormFactor elements, adding nothing to ObservableVector.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public class FormFactorCollection : ObservableVector<FormFactor>
    {
    }
}
