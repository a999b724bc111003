/*
 * Wraps StringBuilder.AppendFormat in generic extension methods for one, two or three arguments,
 * each passing its format and arguments straight through.
 */
using System.Text;

namespace velralix
{
    /// <summary>
    /// Appends formatted values to a StringBuilder.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Each argument goes to AppendFormat as an object, so a value-type argument is boxed on
        /// every call.
        /// </summary>
        public static void ConcatFormat<A>(this StringBuilder sb, string format, A arg0)
        {
            sb.AppendFormat(format, arg0);
        }

        public static void ConcatFormat<A, B>(this StringBuilder sb, string format, A arg0, B arg1)
        {
            sb.AppendFormat(format, arg0, arg1);
        }

        public static void ConcatFormat<A, B, C>(this StringBuilder sb, string format, A arg0, B arg1, C arg2)
        {
            sb.AppendFormat(format, arg0, arg1, arg2);
        }
    }
}
