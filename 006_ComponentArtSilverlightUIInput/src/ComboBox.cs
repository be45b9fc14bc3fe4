using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Browser;


namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Specifies how to slide animate a ComboBox as it collapses
    /// </summary>
    public enum ComboBoxCollapseSlideMode
    {
        /// <summary>
        /// None is the first member, so it is the default value of a field of this type.
        /// </summary>
        None,
        Linear,
        Accelerate,
        Decelerate
    }

    /// <summary>
    /// Specifies how to transition in / out a ComboBox as it collapses
    /// </summary>
    public enum ComboBoxCollapseTransitionMode
    {
        None,
        Fade
    }    
    
	/// <summary>
    /// Specifies the fundamental algorithm for data filtering. 
	/// </summary>
	public enum ComboBoxDataConditionOperand
	{
		/// <summary>
		/// Values follow the same order as SoaComboBoxDataConditionOperand, so the implicit numbers
		/// 0 to 8 match; NotIn (9) has no counterpart in the service enum.
		/// </summary>
		Equals,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual,
		Contains,
		StartsWith,
		NotEqualTo,
		In,
		NotIn
	}

    /// <summary>
    /// Specifies how to slide animate a ComboBox as it expands
    /// </summary>
    public enum ComboBoxExpandSlideMode
    {
        None,
        Linear,
        Accelerate,
        Decelerate
    }

    /// <summary>
    /// Specifies how to transition in / out a ComboBox as it expands
    /// </summary>
    public enum ComboBoxExpandTransitionMode
    {
        None,
        Fade
    }

    /// <summary>
    /// Specifies how by default the Text characters should be matched when a particular letter is typed
    /// </summary>
    public enum ComboBoxFilteringTypeMode
    {
        /// <summary>
        /// StartsWith is the first member, so it is the default value when no mode is set.
        /// </summary>
        StartsWith,
        Contains
    }


    /// <summary>
    /// Specifies whether Items collection or local events will be used to handle data
    /// </summary>
    public enum ComboBoxOperationTypeMode
    {
        /// <summary>
        /// Items uses the Items collection, Event uses local events, and SOA fetches and inserts
        /// items through ISoaComboBoxService.
        /// </summary>
        Items,
        Event,
        SOA
    }

    /// <summary>
    /// Specifies the paging direction when you navigate next / previous pager url
    /// </summary>
    public enum ComboBoxPagingDirection
    {
        Up,
        Down
    }


}
