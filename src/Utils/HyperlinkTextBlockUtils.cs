/*
 * Fills a WPF Paragraph from a small XML string: text nodes become plain runs, and child elements
 * become HyperlinkButton controls whose NavigateUri is the element's href. GetHyperLinkStringXML
 * builds that XML from a sentence by wrapping each occurrence of one word in an anchor tag, and
 * the second CreateParagraph overload chains the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Xml;
using BRIVERIAPluginInterface.CustomControls.HyperlinkButton;
using System.Windows;

namespace UserCenter.Utils
{
    public class HyperlinkTextBlockUtils
    {
        public static string ClassName = "HyperlinkTextBlockUtils";
        /// <summary>
        /// Clears ph first, then walks only the root's direct children, skipping other node kinds
        /// such as comments. A parse error, or an element without href, is caught and logged,
        /// leaving ph with whatever inlines were added so far.
        /// </summary>
        public static void CreateParagraph(ref Paragraph ph, string xmlString, Style style = null, SolidColorBrush normalTextColor = null)
        {
            try
            {
                ph.Inlines.Clear();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlString);

                
                IEnumerator ie = doc.DocumentElement.ChildNodes.GetEnumerator();
                while (ie.MoveNext())
                {
                    XmlNode xn = (XmlNode)ie.Current;
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        InlineUIContainer iu = new InlineUIContainer();
                        // The element's InnerText becomes the button text, so any nested markup is
                        // flattened to plain text.
                        iu.Child = CreateHyperlinkButton(xn.InnerText, xn.Attributes.GetNamedItem("href").Value, style);
                        ph.Inlines.Add(iu);
                    }
                    else if(xn.NodeType == XmlNodeType.Text)
                    {
                        Run r = new Run();
                        // Example: "<root>Read <a href=\"u\">terms</a> here</root>" yields the run
                        // "Read  ", a button "terms" and the run " here ".
                        r.Text = xn.InnerText + " ";
                        if(normalTextColor!= null)
                        {
                            r.Foreground = normalTextColor;
                        }
                        ph.Inlines.Add(r);
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.MiscUtils.WriteExceptionLog(ex, "", "CreateParagraph");
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "CreateParagraph");
            }            
        }

        public static void CreateParagraph(ref Paragraph ph, string s, string linkWord, string linkUrl, Style style = null, SolidColorBrush normalTextColor = null)
        {
            CreateParagraph(ref ph, GetHyperLinkStringXML(s, linkWord, linkUrl), style, normalTextColor);
        }

        private static Button CreateHyperlinkButton(string text, string url, Style style= null)
        {
            HyperlinkButton link = new HyperlinkButton();
            link.NavigateUri = url;
            link.Content = text;
            link.Style = style;
            return link;
        }

        private static string CreateHyperLinkTagString(string word, string url)
        {
            // A blank url leaves the word as plain text; the url is escaped for the attribute,
            // while word arrives already escaped.
            return string.IsNullOrWhiteSpace(url) ? word : ("<a href=\"" + System.Security.SecurityElement.Escape(url) + "\">" + word + "</a>");
        }

        /// <summary>
        /// Escapes s and linkWord the same way, so the match still works when either holds &amp;,
        /// &lt;, &gt;, quotes or apostrophes. Every occurrence of the word is wrapped, not just the
        /// first.
        /// </summary>
        public static string GetHyperLinkStringXML(string s, string linkWord, string linkUrl)
        {
            string ret = System.Security.SecurityElement.Escape(s);
            if (!string.IsNullOrWhiteSpace(linkWord))
            {
                string word = System.Security.SecurityElement.Escape(linkWord);
                ret = ret.Replace(word, CreateHyperLinkTagString(word, linkUrl));
            }
            return "<root>" + ret + "</root>";
        }
    }
}
