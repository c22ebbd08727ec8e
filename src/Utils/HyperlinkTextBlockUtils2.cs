/*
 * Splices clickable links into WPF text. RelaceMultipleHyperLink fills a TextBlock directly from a
 * list of search strings and prepared Hyperlink objects. The CreateParagraph overloads work in two
 * steps. First, GetHyperLinkStringXML turns plain text plus a dictionary of link texts into a
 * small XML fragment, with <a href> elements around each matched text. Then the XML overload walks
 * that fragment, emitting a Run for each text node and a HyperlinkButton hosted in an
 * InlineUIContainer for each element.
 */
using BRIVERIAPluginInterface.CustomControls.HyperlinkButton;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace UserCenter.Utils
{
    public class HyperlinkTextBlockUtils2
    {
        public static string ClassName = "HyperlinkTextBlockUtils2";

        /// <summary>
        /// To build the mutple hyperlinks with single TextBlock
        /// </summary>
        public static void RelaceMultipleHyperLink(ref TextBlock textBlock, List<Hyperlink> hyperlinkList, string inputString, List<String> replaceStrList)
        {
            try
            {
                textBlock.Inlines.Clear();
                string tempString = inputString;

                // Tokens are consumed in list order and each search starts after the previous
                // match. For example, "Read Terms and Privacy" with ["Terms","Privacy"] yields
                // "Read ", the Terms link, " and ", the Privacy link, and then an empty trailing
                // run.
                for (int i = 0; i < replaceStrList.Count; i++)
                {
                    int replaceIndex = tempString.IndexOf(replaceStrList[i]);
                    // A token that is absent from the remaining text is skipped, along with any
                    // token that only occurs before an earlier match.
                    if (replaceIndex >= 0)
                    {
                        string textBeforeLink = tempString.Substring(0, replaceIndex);
                        textBlock.Inlines.Add(textBeforeLink);

                        foreach (Hyperlink link in hyperlinkList)
                        {
                            // The link is chosen by comparing its Tag to the token. If no link has
                            // that Tag, the token's text is dropped from the output entirely.
                            if ((string)link.Tag == replaceStrList[i])
                            {
                                textBlock.Inlines.Add(link);
                                break;
                            }
                        }

                        // Keeps only the text after the matched token, so that the next search
                        // cannot match inside text already emitted.
                        tempString = tempString.Substring(replaceIndex + replaceStrList[i].Length);
                    }
                }

                // Whatever follows the last match, or the whole input if nothing matched, becomes
                // the final inline.
                textBlock.Inlines.Add(tempString);

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the TextBlock may be left holding only
                // the inlines added before the failure.
                MiscUtils.WriteAccountExceptionLog(ex, "", "RelaceMultipleHyperLink");
            }
        }

        /// <summary>
        /// Expects a single root element. Only its direct children are rendered: text nodes become
        /// Runs, elements become link buttons, and other node types are ignored.
        /// </summary>
        public static void CreateParagraph(ref Paragraph ph, string xmlString, Style style = null, SolidColorBrush normalTextColor = null)
        {
            try
            {
                ph.Inlines.Clear();

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Malformed XML throws here and is caught below, which leaves the paragraph
                // cleared but empty.
                doc.LoadXml(xmlString);

                foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // An element's InnerText flattens any nested markup, so only its text reaches
                    // the button.
                    if (node.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        InlineUIContainer uiContainer = new InlineUIContainer();
                        string nodeInnerText = node.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
                        // Each element must carry an href attribute. Without one, GetNamedItem
                        // returns null, the access throws, and the paragraph keeps only the
                        // inlines added before that point.
                        uiContainer.Child = CreateHyperlinkButton(nodeInnerText, node.Attributes.GetNamedItem("href").Value, style);
                        // Centers the hosted button on the line so it sits level with the
                        // surrounding Runs.
                        uiContainer.BaselineAlignment = BaselineAlignment.Center;
                        ph.Inlines.Add(uiContainer);
                    }
                    else if (node.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        Run run = new Run();
                        run.Text = node.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
                        if (normalTextColor != null)
                        {
                            run.Foreground = normalTextColor;
                        }
                        ph.Inlines.Add(run);
                    }
                }
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "CreateParagraph");
            }
        }

        /// <summary>
        /// In linkDic, each key is the text to find and each value is its URL. A blank URL leaves
        /// that text as plain text.
        /// </summary>
        public static void CreateParagraph(ref Paragraph ph, string s, Dictionary<string, string> linkDic, Style style = null, SolidColorBrush normalTextColor = null)
        {
            string xmlString = GetHyperLinkStringXML(s, linkDic);
            CreateParagraph(ref ph, xmlString, style, normalTextColor);
        }

        /// <summary>
        /// In linkDic, each key is the text to find. Value.Key is the text shown in its place, and
        /// Value.Value is the URL.
        /// </summary>
        public static void CreateParagraph(ref Paragraph ph, string s, Dictionary<string, KeyValuePair<string, string>> linkDic, Style style = null, SolidColorBrush normalTextColor = null)
        {
            string xmlString = GetHyperLinkStringXML(s, linkDic);
            CreateParagraph(ref ph, xmlString, style, normalTextColor);
        }

        /// <summary>
        /// Turns every occurrence of hyperText into a button that raises handler instead of
        /// navigating. fontSize is applied both to the paragraph and to each button.
        /// </summary>
        public static void CreateParagraph(ref Paragraph ph, string s, string hyperText, RoutedEventHandler handler, Style style = null, SolidColorBrush normalTextColor = null, int fontSize = 14)
        {
            Dictionary<string, string> linkDic = new Dictionary<string, string>();
            // The URL only has to be non-blank so that CreateHyperLinkTagString emits an <a>
            // element. The href itself is never read in this overload.
            linkDic.Add(hyperText, "handler");
            string xmlString = GetHyperLinkStringXML(s, linkDic);
            try
            {
                ph.Inlines.Clear();

                ph.FontSize = fontSize;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlString);

                foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        InlineUIContainer uiContainer = new InlineUIContainer();
                        string nodeInnerText = node.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
                        // Each button gets the same handler, so the handler cannot tell which
                        // occurrence was clicked from anything set here.
                        uiContainer.Child = CreateHyperlinkButton(nodeInnerText, handler, style, fontSize);
                        uiContainer.BaselineAlignment = BaselineAlignment.Center;
                        ph.Inlines.Add(uiContainer);
                    }
                    else if (node.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        Run run = new Run();
                        run.Text = node.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
                        if (normalTextColor != null)
                        {
                            run.Foreground = normalTextColor;
                        }
                        ph.Inlines.Add(run);
                    }
                }
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "CreateParagraph");
            }
        }

        private static Button CreateHyperlinkButton(string text, string url, Style style = null)
        {
            // NavigateUri receives the href text as is, and null style leaves the button's default
            // style in effect.
            return new HyperlinkButton() { NavigateUri = url, Content = text, Style = style };
        }

        private static Button CreateHyperlinkButton(string text, RoutedEventHandler handler, Style style = null, int fontSize = 14)
        {
            HyperlinkButton linkBut = new HyperlinkButton() { Content = text, Style = style, FontSize = fontSize };
            // Subscribes the caller's handler; the button holds a reference to it for as long as
            // the button lives.
            linkBut.Click += handler;
            return linkBut;
        }

        /// <summary>
        /// The URL is escaped with SecurityElement.Escape so that quotes or angle brackets cannot
        /// break the href attribute. The word is inserted unchanged, and both callers run it
        /// through their Replace chain first.
        /// </summary>
        private static string CreateHyperLinkTagString(string word, string url)
        {
            if (!String.IsNullOrWhiteSpace(url))
                return "<a href=\"" + System.Security.SecurityElement.Escape(url) + "\">" + word + "</a>";
            else
                return word;

        }

        public static string GetHyperLinkStringXML(string s, Dictionary<string, string> linkDic)
        {
            // The same Replace chain is applied to the text and to each key, so that a key is
            // compared against the text in the same form.
            s = s.Replace("<", "&lt;").Replace(">", "&gt;").Replace("&", "&amp;");
            foreach (string key in linkDic.Keys)
            {
                string newKey = key.Replace("<", "&lt;").Replace(">", "&gt;").Replace("&", "&amp;");
                string value = linkDic[key];
                // String.Replace wraps every occurrence of the key, not just the first one. Keys
                // are applied in dictionary enumeration order.
                s = s.Replace(newKey, CreateHyperLinkTagString(newKey, value));
            }
            // The root wrapper gives the fragment one document element, which LoadXml requires
            // when text and links sit side by side.
            return "<root>" + s + "</root>";
        }

        public static string GetHyperLinkStringXML(string s, Dictionary<string, KeyValuePair<string, string>> linkDic)
        {
            s = s.Replace("<", "&lt;").Replace(">", "&gt;").Replace("&", "&amp;");
            foreach (string key in linkDic.Keys)
            {
                string newKey = key.Replace("<", "&lt;").Replace(">", "&gt;").Replace("&", "&amp;");
                string value = linkDic[key].Key.Replace("<", "&lt;").Replace(">", "&gt;").Replace("&", "&amp;");
                string link = linkDic[key].Value;
                // The searched key and the displayed text can differ. With a blank link, the key
                // is still replaced, but by the display text alone.
                s = s.Replace(newKey, CreateHyperLinkTagString(value, link));
            }
            return "<root>" + s + "</root>";
        }
    }
}
