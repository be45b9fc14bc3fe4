/*
 * Turns the schema rowsets of a loaded XmlaCubeContext into a cube of the Data.MD model. Each
 * dimension row becomes a Dimension, or the MeasureDimension when its type is
 * MD_DIMTYPE_MEASURE. Measure groups and measures go under the measure dimension, each measure
 * also under the group it names. Hierarchies go under the dimension whose unique name they carry
 * and levels under their hierarchy, in row order. Rows naming an object that is not there are
 * left out. Level members are not loaded.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	using ComponentArt.Win.DataVisualization.Data.MD;

	public class XmlaCubeBuilder
	{
		#region Constructors (1) 

		public XmlaCubeBuilder(XmlaCubeContext cubeContext)
		{
			Cube cube = new Cube();
			cube.Name = cubeContext.Cube.CubeName;
			cube.Caption = cubeContext.Cube.CubeCaption;

			MeasureDimension measureDimension = null;
			Dictionary<string, Dimension> dimensions = new Dictionary<string, Dimension>();
			foreach (DimensionRowset row in cubeContext.Dimensions)
			{
				DimensionBase dimension;
				if (row.DimensionType == DimensionType.MD_DIMTYPE_MEASURE)
				{
					dimension = measureDimension = new MeasureDimension();
				}
				else
				{
					dimension = dimensions[row.DimensionUniqueName] = new Dimension();
				}
				dimension.Name = row.DimensionName;
				dimension.Caption = row.DimensionCaption;
				dimension.UniqueName = row.DimensionUniqueName;
				dimension.Description = row.Description;
				dimension.DefaultHierarchy = row.DefaultHierarchy;
				cube.Dimensions.Add(dimension);
			}

			if (measureDimension != null)
			{
				Dictionary<string, MeasureGroup> measureGroups = new Dictionary<string, MeasureGroup>();
				foreach (MeasureGroupRowset row in cubeContext.MeasureGroups)
				{
					MeasureGroup measureGroup = new MeasureGroup();
					measureGroup.Name = row.MeasureGroupName;
					measureGroup.Caption = row.MeasureGroupCaption;
					measureGroup.Description = row.Description;
					measureGroup.ParentDimension = measureDimension;
					measureGroups[row.MeasureGroupName] = measureGroup;
					measureDimension.MeasureGroups.Add(measureGroup);
				}

				foreach (MeasureRowset row in cubeContext.Measures)
				{
					Measure measure = new Measure();
					measure.Name = row.MeasureName;
					measure.Caption = row.MeasureCaption;
					measure.UniqueName = row.MeasureUniqeName;
					measure.Description = row.Description;
					measure.Expression = row.Expression;
					measure.Units = row.MeasureUnits;
					measure.NumericPrecision = row.NumericPrecision;
					measure.NumericScale = row.NumericScale;
					measure.ParentDimension = measureDimension;
					MeasureGroup measureGroup;
					if (row.MeasureGroupName != null && measureGroups.TryGetValue(row.MeasureGroupName, out measureGroup))
					{
						measure.ParentMeasureGroup = measureGroup;
						measureGroup.Measures.Add(measure);
					}
					measureDimension.Measures.Add(measure);
				}
			}

			Dictionary<string, Hierarchy> hierarchies = new Dictionary<string, Hierarchy>();
			foreach (HierarchyRowset row in cubeContext.Hierarchies)
			{
				Dimension dimension;
				if (row.DimensionUniqueName == null || !dimensions.TryGetValue(row.DimensionUniqueName, out dimension))
					continue;
				Hierarchy hierarchy = new Hierarchy();
				hierarchy.Name = row.HierarchyName;
				hierarchy.Caption = row.HierarchyCaption;
				hierarchy.UniqueName = row.HierarchyUniqueName;
				hierarchy.Description = row.Description;
				hierarchy.DisplayFolder = row.HierarchyDisplayFolder;
				hierarchy.DefaultMember = row.DefaultMember;
				hierarchy.HierarchyOrigin = (HierarchyOrigin)row.HierarchyOrigin;
				hierarchies[row.HierarchyUniqueName] = hierarchy;
				dimension.Hierarchies.Add(hierarchy);
			}

			foreach (LevelRowset row in cubeContext.Levels)
			{
				Hierarchy hierarchy;
				if (row.HierarchyUniqueName == null || !hierarchies.TryGetValue(row.HierarchyUniqueName, out hierarchy))
					continue;
				Level level = new Level();
				level.Name = row.LevelName;
				level.Caption = row.LevelCaption;
				level.UniqueName = row.LevelUniqueName;
				level.Description = row.Description;
				level.LevelNumber = row.LevelNumber;
				hierarchy.Levels.Add(level);
			}

			Cube = cube;
		}

		#endregion Constructors 

		#region Properties (1) 

		public Cube Cube { get; private set; }

		#endregion Properties 
	}
}
