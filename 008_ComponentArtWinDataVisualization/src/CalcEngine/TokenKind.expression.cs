/*
 * Internal token categories for the expression language, from Name (0) to End (5).
 */
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    enum TokenKind
    {
        Name,
        Number,
        Literal,
        Text,
        Color,
        End
    }
}
