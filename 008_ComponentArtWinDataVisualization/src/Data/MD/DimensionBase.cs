/*
 * Names shared by the regular dimensions and the measure dimension of a cube. DefaultHierarchy
 * holds the unique name of the dimension's default hierarchy as the server reports it.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public abstract class DimensionBase : IUniqueMember
    {
        public string Name
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }

        public string UniqueName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string DefaultHierarchy
        {
            get;
            set;
        }
    }
}
