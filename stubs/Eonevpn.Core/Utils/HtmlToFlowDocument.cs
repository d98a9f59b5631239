/*
 * Stand-in for the core library's HTML reader (Eonevpn.Core.Utils): turns a notice's HTML into a
 * FlowDocument. Block tags make paragraphs or line breaks, b/strong, i/em and u make formatted runs,
 * a makes a hyperlink that opens the browser; entities are decoded and other tags are dropped.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Eonevpn.Core.Utils
{
    public static class HtmlToFlowDocument
    {
        private static readonly Regex Tag = new(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>", RegexOptions.Compiled);
        private static readonly Regex Href = new(@"href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
        private static readonly Regex Space = new(@"\s+");

        public static FlowDocument ParseHtml(string? html, FontFamily? font, double fontSize, double width)
        {
            html ??= string.Empty;
            var document = new FlowDocument { FontSize = fontSize };
            if (width > 0) document.PageWidth = width;
            if (font != null) document.FontFamily = font;

            Paragraph? paragraph = null;
            Hyperlink? link = null;
            int bold = 0, italic = 0, underline = 0;

            InlineCollection Inlines()
            {
                if (paragraph == null)
                {
                    paragraph = new Paragraph();
                    document.Blocks.Add(paragraph);
                }
                return link?.Inlines ?? paragraph.Inlines;
            }

            void AddText(string text)
            {
                text = WebUtility.HtmlDecode(Space.Replace(text, " "));
                if (text.Length == 0 || (paragraph == null && string.IsNullOrWhiteSpace(text))) return;
                var run = new Run(text);
                if (bold > 0) run.FontWeight = FontWeights.Bold;
                if (italic > 0) run.FontStyle = FontStyles.Italic;
                if (underline > 0) run.TextDecorations = TextDecorations.Underline;
                Inlines().Add(run);
            }

            var position = 0;
            foreach (Match match in Tag.Matches(html))
            {
                AddText(html.Substring(position, match.Index - position));
                position = match.Index + match.Length;

                var closing = match.Groups[1].Value == "/";
                var step = closing ? -1 : 1;
                var name = match.Groups[2].Value.ToLowerInvariant();
                switch (name)
                {
                    case "p": case "div":
                        paragraph = null;
                        break;
                    case "li":
                        paragraph = null;
                        if (!closing) AddText("• ");
                        break;
                    case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
                        paragraph = null;
                        bold = Math.Max(0, bold + step);
                        break;
                    case "br":
                        Inlines().Add(new LineBreak());
                        break;
                    case "b": case "strong":
                        bold = Math.Max(0, bold + step);
                        break;
                    case "i": case "em":
                        italic = Math.Max(0, italic + step);
                        break;
                    case "u":
                        underline = Math.Max(0, underline + step);
                        break;
                    case "a":
                        if (closing)
                        {
                            link = null;
                            break;
                        }
                        var href = Href.Match(match.Groups[3].Value);
                        if (!href.Success || !Uri.TryCreate(WebUtility.HtmlDecode(href.Groups[1].Value), UriKind.Absolute, out var uri)) break;
                        var hyperlink = new Hyperlink { NavigateUri = uri };
                        hyperlink.RequestNavigate += (_, e) =>
                            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                        Inlines().Add(hyperlink);
                        link = hyperlink;
                        break;
                }
            }
            AddText(html.Substring(position));
            return document;
        }
    }
}
