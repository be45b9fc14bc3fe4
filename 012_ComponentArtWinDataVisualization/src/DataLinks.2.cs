/*
 * Binds properties of one target object to expressions that are evaluated against a data source.
 * DataLinks keeps one DataLink per registered property and expression pair. SetDataSource
 * evaluates each link's expression with the data source as the context's Self and writes the
 * result into the target property through reflection. A link registered after SetDataSource is not
 * applied until the next SetDataSource call.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataLink
    {
        public DataLink(object targetObject, string targetProperty, string expression)
        {
            this.targetObject = targetObject;
            this.targetProperty = targetProperty;

            try
            {
                // Assigning Code can throw ExpressionEvaluatorException, so an invalid expression
                // is reported when the link is created, not when a data source arrives.
                evaluator.Code = expression;
            }
            catch (ExpressionEvaluatorException e)
            {
                Utils.ExceptionHandler(this, new Exception("Unable to create data link for '" + targetObject.GetType().Name + "." + targetProperty + "': " + e.Message));
            }

            // Looks up a public property by exact name and caches it for every later
            // LinkToDataSource call.
            propertyInfo = targetObject.GetType().GetProperty(targetProperty);

            if (propertyInfo == null)
            {
                Utils.ExceptionHandler(this, new Exception("Unable to create data link: type '" + targetObject.GetType().Name + "' doesn't have property '" + targetProperty + "'."));
            }

            propertyType = propertyInfo.PropertyType;
        }

        public void LinkToDataSource(object dataSource)
        {
            // The one context object is reused for every evaluation; only Self changes with each
            // data source.
            context.Self = dataSource;
            object result = null;

            try
            {
                result = evaluator.Evaluate(context);
            }
            catch (ExpressionEvaluatorException e)
            {
                Utils.ExceptionHandler(this, new Exception("Error in evaluation of '" + targetObject.GetType().Name + "." + targetProperty + "': " + e.Message));
            }

            Utils.AssignValueToProperty(targetObject, propertyInfo, result);
        }

        ExpressionEvaluator evaluator = new ExpressionEvaluator();
        ExpressionEvaluationContext context = new ExpressionEvaluationContext(null);
        PropertyInfo propertyInfo;
        Type propertyType;
        string targetProperty;
        string expression;
        object targetObject;
    }


    class DataLinks
    {
        public DataLinks(object targetObject)
        {
            this.targetObject = targetObject;
        }

        public void RegisterLink(string targetProperty, string expression)
        {
            // A pair whose property name or expression is null or empty is skipped without any
            // error.
            if (!string.IsNullOrEmpty(targetProperty) && !string.IsNullOrEmpty(expression))
            {
                dataLinks.Add(new DataLink(targetObject, targetProperty, expression));
            }
        }

        public void SetDataSource(object dataSource)
        {
            // Links are evaluated and assigned in the order they were registered.
            foreach (DataLink l in dataLinks)
            {
                l.LinkToDataSource(dataSource);
            }
        }

        Collection<DataLink> dataLinks = new Collection<DataLink>();
        object targetObject;
    }

}
