/*
 * One member of a member filter and how the filter treats it.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MemberFilterItem
    {
        public Member Member
        {
            get;
            set;
        }

        public MemberFilterType FilterType
        {
            get;
            set;
        }
    }
}
