/*
 * Name leaf of the calc engine's tree (part 008): a variable, function, member or parameter name.
 */
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    public class ASNodeName : ASNode
    {
        public ASNodeName(string name, int location)
        {
            this.OpKind = OpKind.Name;
            this.Name = name;
            this.Location = location;
        }

        public string Name { get; private set; }
    }
}
