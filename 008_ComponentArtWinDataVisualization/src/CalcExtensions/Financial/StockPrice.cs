/*
 * Holds one stock price record (open, high, low, close, volume and date) as plain settable
 * properties. It can be filled one property at a time after the empty constructor, or all at once
 * through the six-argument constructor.
 */
using ComponentArt.Win.DataVisualization.CalcEngine;
using System;

namespace ComponentArt.Win.DataVisualization.CalcExtensions.Financial
{
    public class StockPrice
    {
        public StockPrice() { }

        public StockPrice(DateTime Date, double Open, double High, double Low, double Close, double Volume)
        {
            this.Open = Open;
            this.High = High;
            this.Low = Low;
            this.Close = Close;
            this.Volume = Volume;
            this.Date = Date;
        }

        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Open { get; set; }
        public double Volume { get; set; }

        public DateTime Date { get; set; }
    }
}
