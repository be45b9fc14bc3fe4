/*
 * Event-argument types that deliver the results of asynchronous catalog, cube, dimension,
 * measure-group, measure-group-dimension, measure, hierarchy, level and member queries. Each one
 * keeps the result sequence it receives at construction, next to the error, cancellation flag and
 * user state that AsyncCompletedEventArgs stores. Reading the result goes through RaiseExceptionIfNecessary first.
 * So a handler that reads the result of a failed or cancelled operation gets an exception instead
 * of a partial or null sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Common;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class GetCatalogsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Catalog> catalogs;

        public GetCatalogsCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Catalog> catalogs)
            : base(error, cancelled, userState)
        {
            this.catalogs = catalogs;
        }

        public IEnumerable<Catalog> Catalogs
        {
            get
            {
                // Throws if the operation was cancelled or ended with an error, so Error and
                // Cancelled should be checked before Catalogs is read.
                this.RaiseExceptionIfNecessary();
                return this.catalogs;
            }
        }
    }

    public class GetCubesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Cube> cubes;

        /// <summary>
        /// Arguments follow the AsyncCompletedEventArgs order, with the result sequence last.
        /// </summary>
        public GetCubesCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Cube> cubes)
            : base(error, cancelled, userState)
        {
            this.cubes = cubes;
        }

        public IEnumerable<Cube> Cubes
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.cubes;
            }
        }
    }

    public class GetDimensionsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Dimension> dimensions;

        public GetDimensionsCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Dimension> dimensions)
            : base(error, cancelled, userState)
        {
            this.dimensions = dimensions;
        }

        public IEnumerable<Dimension> Dimensions
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.dimensions;
            }
        }
    }

    public class GetMeasureGroupsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<MeasureGroup> measureGroups;

        public GetMeasureGroupsCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<MeasureGroup> measureGroups)
            : base(error, cancelled, userState)
        {
            this.measureGroups = measureGroups;
        }

        public IEnumerable<MeasureGroup> MeasureGroups
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.measureGroups;
            }
        }
    }

    /// <summary>
    /// Holds the dimensions of a measure group, with the same guarded access as
    /// GetDimensionsCompletedEventArgs.
    /// </summary>
    public class GetMeasureGroupDimensionsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Dimension> dimensions;

        public GetMeasureGroupDimensionsCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Dimension> dimensions)
            : base(error, cancelled, userState)
        {
            this.dimensions = dimensions;
        }

        public IEnumerable<Dimension> Dimensions
        {
            get
            {
                // Throws if the operation was cancelled or failed, so Error and Cancelled should
                // be checked first.
                this.RaiseExceptionIfNecessary();
                return this.dimensions;
            }
        }
    }

    public class GetMeasuresCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Measure> measures;

        public GetMeasuresCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Measure> measures)
            : base(error, cancelled, userState)
        {
            this.measures = measures;
        }

        public IEnumerable<Measure> Measures
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.measures;
            }
        }
    }

    public class GetHierarchiesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Hierarchy> hierarchies;

        public GetHierarchiesCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Hierarchy> hierarchies)
            : base(error, cancelled, userState)
        {
            this.hierarchies = hierarchies;
        }

        public IEnumerable<Hierarchy> Hierarchies
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.hierarchies;
            }
        }
    }

    public class GetLevelsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Level> levels;

        public GetLevelsCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Level> levels)
            : base(error, cancelled, userState)
        {
            this.levels = levels;
        }

        public IEnumerable<Level> Levels
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.levels;
            }
        }
    }

    public class GetMembersCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Member> members;

        public GetMembersCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Member> members)
            : base(error, cancelled, userState)
        {
            this.members = members;
        }

        public IEnumerable<Member> Members
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.members;
            }
        }
    }

    public class GetChildMembersCompletedEventArgs : AsyncCompletedEventArgs
    {
        private IEnumerable<Member> members;

        public GetChildMembersCompletedEventArgs(Exception error, bool cancelled, object userState, IEnumerable<Member> members)
            : base(error, cancelled, userState)
        {
            this.members = members;
        }

        public IEnumerable<Member> Members
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return this.members;
            }
        }
    }
}
