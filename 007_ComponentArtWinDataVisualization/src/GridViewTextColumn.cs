namespace ComponentArt.Win.DataVisualization.DataGrids {
    /// <summary>
    /// Represents a text column displaying its values in a plain text TextBlocks.
    /// </summary>
    public class GridViewTextColumn : GridViewBoundColumn {
    }
}
