/*
 * An Exception that carries only the caller's message.
 */
using System;

namespace ComponentArt.Silverlight.UI.Utils
{
	public class InvalidTemplateException : Exception
	{
		public InvalidTemplateException(string message) :
			base(message)
		{
		}
	}
}
