namespace ComponentArt.Win.DataVisualization.Input
{
	/// <summary>
	/// Types of pointer devices.
	/// </summary>
	public enum PointerDeviceType
	{
		/// <summary>
		/// Touch screen.
		/// </summary>
		Touch,
		/// <summary>
		/// Pen device.
		/// </summary>
		Pen,
		/// <summary>
		/// Mouse or other pointer device that is not listed.
		/// </summary>
		Mouse
	}
}
