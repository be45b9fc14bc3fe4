namespace ComponentArt.Win.DataVisualization.Charting
{
}
