/*
 * One catalog on an OLAP server: name, description, roles and the time it was last changed.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Catalog
    {
        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Roles
        {
            get;
            set;
        }

        public DateTime DateModified
        {
            get;
            set;
        }
    }
}
