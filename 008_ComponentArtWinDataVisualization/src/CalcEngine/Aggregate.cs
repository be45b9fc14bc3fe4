/*
 * Accumulates running statistics over values fed one at a time to Process, updating every figure
 * after each call so the properties are always current.
 */
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
	#region "Aggregate"

	public class Aggregate
	{
		public Aggregate()
		{
			Min = double.MaxValue;
			Max = double.MinValue;
		}

		public int Count { get; private set; }

		public double Min { get; private set; }

		public double Max { get; private set; }

		public double Avg { get; private set; }

		public double Sum { get; private set; }

		public double Sum2 { get; private set; }

		public double Variance { get; private set; }

		public double StdDev { get; private set; }

		public void Process(double x)
		{
			Count += 1;
			Min = System.Math.Min(Min, x);
			Max = System.Math.Max(Max, x);
			Sum += x;
			Sum2 += x * x;
			Avg = Sum / Count;
			// Sample variance, for example for 2 and 4: Sum=6, Sum2=20, Avg=3, giving (20-18)/1=2.
			Variance = Count > 1 ? (Sum2 - Count * Avg * Avg) / (Count - 1) : 0.0;
			StdDev = System.Math.Sqrt(Variance);
		}
	}

	#endregion
}
