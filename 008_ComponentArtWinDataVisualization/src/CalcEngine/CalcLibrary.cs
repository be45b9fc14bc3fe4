/*
 * Keeps a table from names to nodes, built by running Source through a fresh ExpressionEvaluator
 * and keeping every context entry whose value is an ASNode; other values are dropped. Setting
 * Source rebuilds the table only when the text changes, and GetProperty answers lookups by name
 * for IPropertyProvider users.
 */
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{

    /// <summary>
    /// The Calc Library lets you create code fragments and assign a name.  It is a dictionary of the ASNodes
    /// produced by evaluating its source with an ExpressionEvaluator.
    /// </summary>
    [ContentProperty("Source")]
    public class CalcLibrary : Dictionary<string, ASNode>, IPropertyProvider
    {
        private string source;

        /// <summary>
        /// Gets or sets the Source property.
        /// </summary>
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                // Assigning the same text again does nothing, so the table is not rebuilt.
                if (value != source)
                {
                    source = value;
                    Compile();
                }
            }
        }

        /// <summary>
        /// Evaluates the source and keeps the resulting ASNode values by name.
        /// </summary>
        private void Compile()
        {
            var ee = new ExpressionEvaluator();
            var context = new ExpressionEvaluationContext(null);
            // Evaluation runs before Clear, so if it throws, the exception leaves the Source
            // setter with the new text stored and the previous entries still in place.
            ee.Evaluate(source, context);
            Dictionary<string, object>.Enumerator enumerator;
            enumerator = context.GetEnumerator();
            Clear();
            while (enumerator.MoveNext())
            {
                // Only ASNode values are kept; a name bound to a number or a string is dropped.
                if (enumerator.Current.Value is ASNode)
                    Add(enumerator.Current.Key, (ASNode)(enumerator.Current.Value));
            }
        }

        #region IPropertyProvider Members

        /// <summary>
        /// Gets the node with the given name, or null.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <returns>The node, or null if there is none.</returns>
        public object GetProperty(string name)
        {
            ASNode result = null;
            // TryGetValue leaves result null for an unknown name, so a missing entry gives null,
            // not an exception.
            TryGetValue(name, out result);
            return result;
        }

        #endregion
    }
}
