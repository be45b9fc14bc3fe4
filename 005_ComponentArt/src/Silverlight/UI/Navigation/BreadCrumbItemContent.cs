/*
 * Breadcrumb item content control whose getItemText reads the text of its templated TextBlock
 * named "ItemText".
 */
using System.Windows;

using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;



namespace ComponentArt.Silverlight.UI.Navigation
{
    internal class BreadCrumbItemContent : ContentControl
    {
        // Underlying sub-controls
        internal TextBlock ItemText;

                
        internal string getItemText()
        {
            // The lookup runs again on every call and overwrites the ItemText field.
            this.ItemText = (TextBlock)Visual.FindElementByName(this, "ItemText");
            if (ItemText != null && ItemText.Text != null)
            {
                return ItemText.Text;
            }

            // Missing element or null text yields an empty string, never null.
            return "";
        }
    }
}
