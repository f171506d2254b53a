// Stand-in for the Cyotek BBCode formatter (not served by any registry), compiled into
// ModInstallerData2 beside its IHtmlFormatter. Turns the tags the descriptions
// use into HTML; [imgpath], [hdrimgpath] and [credits] pass through untouched.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Cyotek.Web.BbCodeFormatter
{
    internal class RegexFormatter : IHtmlFormatter
    {
        private readonly Regex regex;

        private readonly string replace;

        public RegexFormatter(string pattern, string replace)
        {
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            this.replace = replace;
        }

        public string Format(string data)
        {
            string previous;
            do
            {
                previous = data;
                data = regex.Replace(data, replace);
            } while (data != previous);
            return data;
        }
    }

    internal class TextFormatter : IHtmlFormatter
    {
        private readonly string find;

        private readonly string replace;

        public TextFormatter(string find, string replace)
        {
            this.find = find;
            this.replace = replace;
        }

        public string Format(string data)
        {
            return data.Replace(find, replace);
        }
    }

    public static class BbCodeProcessor
    {
        private static readonly List<IHtmlFormatter> formatters = new List<IHtmlFormatter>
        {
            new TextFormatter("&", "&amp;"),
            new TextFormatter("<", "&lt;"),
            new TextFormatter(">", "&gt;"),
            new TextFormatter("\r\n", "\n"),
            new RegexFormatter(@"\[b\](.*?)\[/b\]", "<b>$1</b>"),
            new RegexFormatter(@"\[i\](.*?)\[/i\]", "<i>$1</i>"),
            new RegexFormatter(@"\[u\](.*?)\[/u\]", "<u>$1</u>"),
            new RegexFormatter(@"\[color=([^\]]+)\](.*?)\[/color\]", "<span style=\"color:$1\">$2</span>"),
            new RegexFormatter(@"\[size=([0-9]+)\](.*?)\[/size\]", "<font size=\"$1\">$2</font>"),
            new RegexFormatter(@"\[url=([^\]]+)\](.*?)\[/url\]", "<a href=\"$1\">$2</a>"),
            new RegexFormatter(@"\[url\](.*?)\[/url\]", "<a href=\"$1\">$1</a>"),
            new RegexFormatter(@"\[img\](.*?)\[/img\]", "<img src=\"$1\" />"),
            new RegexFormatter(@"\n?\[list\]\n?(.*?)\n?\[/list\]\n?", "<ul>$1</ul>"),
            new RegexFormatter(@"\n?\[\*\]", "<li>"),
            new RegexFormatter(@"\[table\](.*?)\[/table\]", "<table class=\"bdr\">$1</table>"),
            new RegexFormatter(@"\[tr\](.*?)\[/tr\]", "<tr>$1</tr>"),
            new RegexFormatter(@"\[td\](.*?)\[/td\]", "<td>$1</td>"),
            new RegexFormatter(@"\[mainheader\](.*?)\[/mainheader\]\n?", "<div class=\"header-text\">$1</div>"),
            new RegexFormatter(@"\[boxheader\](.*?)\[/boxheader\]", "<div style=\"font-weight:bold\">$1</div>"),
            new RegexFormatter(@"\[boxdesc\](.*?)\[/boxdesc\]", "<div>$1</div>"),
            new RegexFormatter(@"\[box\](.*?)\[/box\]\n?", "<div style=\"border:1px solid #dcdcdc;padding:5px;margin-bottom:10px\">$1</div>"),
            new TextFormatter("\n", "<br />")
        };

        public static string Format(string text)
        {
            foreach (IHtmlFormatter formatter in formatters)
            {
                text = formatter.Format(text);
            }
            return text;
        }
    }
}
