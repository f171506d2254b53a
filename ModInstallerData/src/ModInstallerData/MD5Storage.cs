using System;
using System.Collections.Generic;

namespace ModInstallerData
{
    /// <summary>Expected MD5 of a package file and when that list was written.</summary>
    public class MD5Storage
    {
        public string Hash { get; set; }
        public DateTime LastEditTime { get; set; }
    }

    /// <summary>The MD5 list of the packages (ModifiedFilesFC6\ModifiedFilesFC6.md5), keyed by relative path.</summary>
    public class MD5Files
    {
        public Dictionary<string, MD5Storage> Dict { get; } = new Dictionary<string, MD5Storage>(StringComparer.OrdinalIgnoreCase);
    }
}
