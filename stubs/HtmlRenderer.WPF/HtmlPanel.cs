// Stand-in for HtmlRenderer.WPF's HtmlPanel (not served by any registry). A renderer is not
// rebuilt: the panel shows the HTML it is given as plain text, in the colour its style gives the
// body, with a line for each list item; links are never clicked.
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public delegate void RoutedEventHandler<T>(object sender, RoutedEventArgs<T> args) where T : class;

    public class RoutedEventArgs<T> : RoutedEventArgs where T : class
    {
        public RoutedEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    public class HtmlPanel : ScrollViewer
    {
        private readonly TextBlock textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };

        private string? text;

        public HtmlPanel()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = textBlock;
        }

        /// <summary>Raised when a link is clicked; this stand-in has no clickable links.</summary>
        public event RoutedEventHandler<HtmlLinkClickedEventArgs>? LinkClicked;

        /// <summary>The HTML document; shown without its style block and tags, in the body's colour.</summary>
        public string? Text
        {
            get => text;
            set
            {
                text = value;
                Match bodyColor = Regex.Match(value ?? "", "\\bbody\\s*\\{[^}]*?(?<![-\\w])color\\s*:\\s*([^;}]+)", RegexOptions.IgnoreCase);
                if (bodyColor.Success)
                {
                    textBlock.Foreground = (Brush)new BrushConverter().ConvertFromString(bodyColor.Groups[1].Value.Trim())!;
                }
                string plain = Regex.Replace(value ?? "", "<style[^>]*>.*?</style>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                plain = Regex.Replace(plain, "<br\\s*/?>|</p>|<li\\b[^>]*>|</ul>|</tr>|</div>", Environment.NewLine, RegexOptions.IgnoreCase);
                plain = Regex.Replace(plain, "<[^>]+>", "");
                textBlock.Text = WebUtility.HtmlDecode(plain);
            }
        }
    }

    public static class HtmlRender
    {
        /// <summary>Fonts handed to the renderer; the stand-in shows plain text in the window's font.</summary>
        public static void AddFontFamily(System.Windows.Media.FontFamily fontFamily)
        {
        }
    }
}
