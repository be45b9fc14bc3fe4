/*
 * Open, high, low and close values, made virtual so a subclass can back them with its own fields.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    public class OHLCItem
    {
        public virtual double Open { get; set; }
        public virtual double High { get; set; }
        public virtual double Low { get; set; }
        public virtual double Close { get; set; }
    }
}
