/*
 * Node of the tree that Parser builds and ExpressionEvaluator walks (part 008's calc engine). A
 * node has a kind, its children in source order, the offset in the source where it starts and the
 * value the evaluator last stored on it. Reading a child past the end gives null, which lets the
 * readers walk argument lists until they run out.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    public class ASNode
    {
        Collection<ASNode> children = new Collection<ASNode>();

        public Collection<ASNode> Children
        {
            get { return this.children; }
        }

        /// <summary>
        /// Gets the child at the given index, or null when there is no such child.
        /// </summary>
        public ASNode this[int index]
        {
            get { return index >= 0 && index < this.children.Count ? this.children[index] : null; }
        }

        public OpKind OpKind { get; set; }

        /// <summary>
        /// The kinds are laid out in bands of one hundred, one band per category.
        /// </summary>
        internal OpCategory OpCategory
        {
            get { return (OpCategory)((int)this.OpKind / 100); }
        }

        public int Location { get; set; }

        /// <summary>
        /// The constant of a leaf, or the result the evaluator stored; this may be a wrapper such
        /// as a property to assign through.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The value with any wrapper resolved.
        /// </summary>
        public object RValue
        {
            get
            {
                ExpressionValue value = this.Value as ExpressionValue;
                return value != null ? value.Evaluate() : this.Value;
            }
        }

        /// <summary>
        /// Writes the tree below this node to the debug output, one node per line.
        /// </summary>
        public void Dump(string indent)
        {
            ASNodeName name = this as ASNodeName;
            System.Diagnostics.Debug.WriteLine(indent + this.OpKind + " " + (name != null ? name.Name : this.Value) + " @" + this.Location);
            foreach (ASNode child in this.children)
            {
                if (child != null)
                    child.Dump(indent + "  ");
            }
        }
    }
}
