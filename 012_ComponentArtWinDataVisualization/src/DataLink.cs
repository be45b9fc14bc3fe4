/*
 * Ties one named property of a target object to a CalcEngine expression. The constructor hands the
 * expression to a per-link evaluator through its Code property and resolves the property by name
 * with reflection. Each later LinkToDataSource call makes the given object the context's Self,
 * evaluates, and writes the result into the property through Utils.AssignValueToProperty. The
 * evaluator and context live as long as the link and are reused for every data source. Errors in
 * both stages are reported through Utils.ExceptionHandler and name the failing Type.Property.
 */
using System;
using System.Linq;
using System.Reflection;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// A unit of linkage between a single data source and single target object's property.
	/// Creation of an instance establishes the relationship.
	/// </summary>
	internal class DataLink
	{
		private ExpressionEvaluationContext context;
		private PropertyInfo propertyInfo;
		private Type propertyType;
		private string targetProperty;
		private string expression;
		private ExpressionEvaluator evaluator = new ExpressionEvaluator();
		private object targetObject;

		public DataLink(object targetObject, string targetProperty, string expression)
		{
			// The context starts with no root object; LinkToDataSource supplies one before each
			// evaluation.
			context = new ExpressionEvaluationContext(null);
			this.targetObject = targetObject;
			this.targetProperty = targetProperty;

			try
			{
				// The catch below expects problems in the expression text to surface as an
				// ExpressionEvaluatorException from this assignment.
				evaluator.Code = expression;

			}
			catch (ExpressionEvaluatorException ex)
			{
				Utils.ExceptionHandler(this, new Exception("Unable to create data link for '"
					+ targetObject.GetType().Name + "." + targetProperty + "': " + ex.Message));
			}

			// Type.GetProperty(string) looks up a public property with a case-sensitive name
			// match.
			propertyInfo = targetObject.GetType().GetProperty(targetProperty);
			if (propertyInfo == null)
			{
				Utils.ExceptionHandler(this,
					new Exception("Unable to create data link: type '"
					+ targetObject.GetType().Name + "' doesn't have property '" + targetProperty + "'."));
			}
			propertyType = propertyInfo.PropertyType;
		}

		/// <summary>
		/// Works out binding: evaluates the surrogate's expression and assigns the result to the surrogate's
		/// target object's property.
		/// </summary>
		/// <param name="dataSource">The object from which to read the data.</param>
		public void LinkToDataSource(object dataSource)
		{
			// Self is replaced on every call, so each evaluation sees only the latest data source.
			context.Self = dataSource;
			object result = null;

			try
			{
				result = evaluator.Evaluate(context);
			}
			catch (ExpressionEvaluatorException ex)
			{
				Utils.ExceptionHandler(this,
					new Exception("Error in evaluation of '"
					+ targetObject.GetType().Name + "." + targetProperty + "': " + ex.Message));
			}

			// If the handler returns after an evaluation error, result is still null, and that
			// null is what gets assigned.
			Utils.AssignValueToProperty(targetObject, propertyInfo, result);
		}
	}
}
