/*
 * Builds the BBCode text of the credits page: a bold title with the game name, a version line, and
 * bold headed lists written with [list] and [*] tags.
 */
namespace ModInstallerData
{
    /// <summary>
    /// The credits page of the wiki ([credits] placeholder).
    /// </summary>
    public static class Credits
    {
        public static string ReturnBBCredits(GameType game, string version)
        {
            // The enum is written by its name, so GameType.FC6 gives "Mod Installer for FC6". The
            // version is inserted as given, and a null leaves nothing after "Version: ".
            return "[b]Mod Installer for " + game + "[/b]\n" +
                   "Version: " + version + "\n\n" +
                   "[b]Libraries[/b]\n" +
                   "[list]" +
                   "[*]K4os.Compression.LZ4 (prepacked files)" +
                   "[*]HtmlRenderer.Core (link events)" +
                   "[*]System.IO.Hashing (CRC-32)" +
                   "[/list]\n" +
                   "[b]Stand-ins of this build[/b]\n" +
                   "[list]" +
                   "[*]HtmlRenderer.WPF: the description panel shows plain text" +
                   "[*]Discord game SDK: no presence service is contacted" +
                   "[*]Cyotek BBCode formatter: the tags the descriptions use" +
                   "[*]Gibbed.IO / Gibbed.Dunia2: streams, game archives and binary object files" +
                   "[/list]";
        }
    }
}
