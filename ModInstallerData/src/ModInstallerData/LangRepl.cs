using System.Collections.Generic;

namespace ModInstallerData
{
    /// <summary>
    /// Placeholder values for a language string: key "file" replaces "{file}".
    /// One LangRepl may hold several pairs, or one pair given to the constructor.
    /// </summary>
    public class LangRepl : Dictionary<string, string>
    {
        public LangRepl()
        {
        }

        public LangRepl(string key, string value)
        {
            Add(key, value);
        }
    }
}
