/*
 * An Exception for a template child missing from XAML; the given name is wrapped in a fixed
 * sentence unless fullMessage is true, in which case the string itself becomes the message.
 */
using System;

namespace ComponentArt.Silverlight.UI.Utils
{
	public class MissingTemplateException : Exception
	{
		public MissingTemplateException()
		{
		}
		
		public MissingTemplateException(string templateChildName) :
			base(string.Format("Template '{0}' is missing from XAML."
			                 , templateChildName))
		{
		}


		public MissingTemplateException(string templateChildName, bool fullMessage) :
			base(fullMessage?templateChildName:string.Format("Template '{0}' is missing from XAML."
			                 , templateChildName))
		{
		}

	}
}
