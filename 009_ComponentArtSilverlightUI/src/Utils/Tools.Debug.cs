#pragma warning disable 618
namespace ComponentArt.Silverlight.UI.Utils
{
    public static partial class Tools
    {
        /// <summary>
        /// These overloads have empty bodies, so calls print nothing and cost only argument
        /// evaluation and boxing.
        /// </summary>
        public static void DebugPrint(string format, object arg0)
        {
        }
        public static void DebugPrint(string format, object arg0, object arg1)
        {
        }
        public static void DebugPrint(string format, object arg0, object arg1, object arg2)
        {
        }
        public static void DebugPrint(string format, object arg0, object arg1, object arg2, object arg3)
        {
        }
        public static void DebugPrint(string format, object arg0, object arg1, object arg2, object arg3, object arg4)
        {
        }
    }
}
