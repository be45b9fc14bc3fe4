using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// Provides drilling functionality for data views
    /// </summary>
    /// <remarks>
    /// <para>
    /// Drillable data views can be drilled down (into) to see lower level of generality or specificity. 
    /// For instance, it is possible to navigate to a lower level of specificity in a time hierarchy.
    /// For instance drilling down from 2007 would reveal months in year 2007 for a time-oriented hierarchy.
    /// </para>
    /// <para>
    /// Similarly, it is possible to drill back up to navigate to a higher level of generality.
    /// </para>
    /// <para>
    /// Generality and specificity of a level is determined by <see cref="Data.MD.IDimensionLevel"/> hierarchy
    /// in a dimension in a user hierarchy.
    /// </para>
    /// </remarks>
    public interface IDrillable
    {
        /// <summary>
        /// Begin drilling
        /// </summary>
        /// <param name="drillTarget">
        /// Drill target, which may be any object. It is known to be generally a level in a dimension in a hierarchy.
        /// </param>
        void BeginDrillDown(object drillTarget);

        /// <summary>
        /// Begin drilling up (drill back)
        /// </summary>
        void BeginDrillUp();

        /// <summary>
        /// Begin drilling up (drill back)
        /// </summary>
        /// <param name="levels">Number of levels to go back</param>
        void BeginDrillUp(int levels);

        /// <summary>
        /// Cancel drilling
        /// </summary>
        /// <remarks>
        /// <para>
        /// If multiple cancel operations are requested on a control,
        /// CancelDrill may be called multiple times. 
        ///</para> 
        /// </remarks>
        void CancelDrill();
    }
}
