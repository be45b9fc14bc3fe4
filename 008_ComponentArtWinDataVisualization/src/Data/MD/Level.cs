/*
 * One level of a hierarchy: its names, its number within the hierarchy and the members loaded for
 * it. Members starts empty; a cube built from schema rowsets leaves it so.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Level : IUniqueMember
    {
        public Level()
        {
            this.Members = new List<Member>();
        }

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

        public int LevelNumber
        {
            get;
            set;
        }

        public List<Member> Members
        {
            get;
            private set;
        }
    }
}
