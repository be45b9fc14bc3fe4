/*
 * Content control for a menu item. getItemText finds the TextBlock named ItemText in its tree on
 * every call, stores it in the ItemText field and returns its text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Utils;
using Visual = ComponentArt.Silverlight.UI.Utils.Visual;

namespace ComponentArt.Silverlight.UI.Navigation
{
	public class MenuItemContent : ContentControl
	{
        internal TextBlock ItemText;    

		public MenuItemContent()
		{
            
		}

        internal string getItemText()
        {
            ItemText = (TextBlock)Visual.FindElementByName(this, "ItemText");
            if (ItemText != null)
            {
                if (ItemText.Text != null)
                {
                    return ItemText.Text;
                }
            }
            // Returns an empty string when the TextBlock is absent or its Text is null.
            return "";
        }

       public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

	}
}
