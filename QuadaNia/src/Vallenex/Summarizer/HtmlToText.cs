using System.IO;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Vallenex.Summarizer
{
    /// <summary>
    /// Plain text of an HTML body: the text of the visible nodes, entities decoded, runs of blanks
    /// made one space, and a line break for each block element and each br.
    /// </summary>
    public class HtmlToText
    {
        static readonly Regex Blanks = new Regex(@"\s+");

        public string ConvertHtml(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        void ConvertTo(HtmlNode node, TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    break;

                case HtmlNodeType.Text:
                    string parent = node.ParentNode.Name;
                    if (parent == "script" || parent == "style" || parent == "head" || parent == "title")
                        break;
                    outText.Write(Blanks.Replace(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text), " "));
                    break;

                default:
                    switch (node.Name)
                    {
                        case "br":
                            outText.Write("\r\n");
                            break;
                        case "p":
                        case "div":
                        case "tr":
                        case "li":
                        case "blockquote":
                        case "h1":
                        case "h2":
                        case "h3":
                        case "h4":
                        case "h5":
                        case "h6":
                            foreach (HtmlNode child in node.ChildNodes)
                                ConvertTo(child, outText);
                            outText.Write("\r\n");
                            return;
                    }
                    foreach (HtmlNode child in node.ChildNodes)
                        ConvertTo(child, outText);
                    break;
            }
        }
    }
}
