using System;

namespace Common.Core.Tools
{
    public static class Text
    {
        /// <summary>
        /// The parts of the text between separators; with removeEmptyEntries, empty parts are
        /// left out.
        /// </summary>
        public static string[] Split(string text, char separator, bool removeEmptyEntries)
        {
            return text.Split(new[] { separator }, removeEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }
    }
}
