using System.Windows;

namespace ComponentArt.Win.DataVisualization.Input
{
	/// <summary>
	/// Enumeration of modifier keys used in keyboard events
	/// </summary>
	public enum  VirtualKeyModifiers
	{
		/// <summary>
		/// Used as a default value to represent an unspecified modifier key
		/// </summary>
		None = 0,
		/// <summary>
		/// The CTRL key on the keyboard was pressed
		/// </summary>
		Control = 1,
		/// <summary>
		/// The ALT key on the keyboard was pressed
		/// </summary>
		Menu = 2,
		/// <summary>
		/// The SHIFT key on the keyboard was pressed
		/// </summary>
		Shift = 4,
		/// <summary>
		/// One of the two WINDOWS keys was pressed
		/// </summary>
		Windows = 8,
	}
}
