/*
 * Plain data holder for one dimension member: its caption, unique name, hierarchy name,
 * description and owning level. All of these are freely settable without notification.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Member : IUniqueMember
    {
        public Member()
        {
        }

        /// <summary>
        /// Caption
        /// </summary>
        public string Caption
        {
            get;
            set;
        }

        /// <summary>
        /// Unique name
        /// </summary>
        public string UniqueName
        {
            get;
            set;
        }

        /// <summary>
        /// Hierarchy name
        /// </summary>
        public string HierarchyName
        {
            get;
            set;
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Set by whoever builds the member; nothing here keeps it consistent with HierarchyName.
        /// </summary>
        public Level ParentLevel
        {
            get;
            set;
        }
    }
}
