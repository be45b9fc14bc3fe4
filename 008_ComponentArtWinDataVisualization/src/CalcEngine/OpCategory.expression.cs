/*
 * Internal grouping of expression operations into general, leaf, unary, binary and special.
 */
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    enum OpCategory
    {
        General,
        Leaf,
        UnaryOperation,
        BinaryOperation,
        Special,
    }
}
