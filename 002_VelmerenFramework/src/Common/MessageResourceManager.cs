/*
 * Looks up message text by key in the MessageResource resource table and, when arguments are
 * given, fills its placeholders with string.Format. Errors fall back rather than throw: a failed
 * format returns the raw text, and an exception during lookup returns the key.
 */
using Velmeren.Framework.Resources;

namespace Velmeren.Framework.Common
{
    /// <summary>
    /// bZ[WXg\[X}l[W[NX
    /// </summary>
    internal static class MessageResourceManager
    {
        /// <summary>
        /// bZ[WL[ɊYQ郁bZ[W擾
        /// </summary>
        /// <param name="key">bZ[WL[</param>
        /// <returns>bZ[W</returns>
        public static string GetMessage(string key)
        {
            // Null arguments mean the text is returned unformatted.
            return GetMessage(key, null);
        }

        /// <summary>
        /// bZ[WL[ɊYQ郁bZ[W擾
        /// </summary>
        /// <param name="key">bZ[WL[</param>
        /// <param name="args">bZ[W߂[^</param>
        /// <returns>bZ[W</returns>
        public static string GetMessage(string key, object[] args)
        {
            try
            {
                string message = MessageResource.ResourceManager.GetString(key);
                // Formatting runs only for a non-empty argument array, so text with no arguments
                // comes back with any "{0}" placeholders left as they are.
                if (args != null && args.Length > 0)
                {
                    try
                    {
                        // For example, the text "Item {0} missing" with args { "A" } gives "Item A
                        // missing".
                        return string.Format(message, args);
                    }
                    catch
                    {
                        // A format error, such as text that refers to {1} when only one argument
                        // is supplied, returns the unformatted text.
                        return message;
                    }
                }
                else
                {
                    return message;
                }
            }
            catch
            {
                // Any exception from the resource lookup ends here, so callers still get a string,
                // namely the key itself.
                return key;
            }
        }
    }
}
