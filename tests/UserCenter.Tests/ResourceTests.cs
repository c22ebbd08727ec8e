using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    public class ResourceTests
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace P = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string EnglishSource = "/GarteDor;component/Strings/strings.en.xaml";

        private static string SrcFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "UserCenter.sln")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "src");
        }

        private static IEnumerable<string> SourceFiles(string src, string pattern)
        {
            return Directory.EnumerateFiles(src, pattern, SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)
                         && !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void EveryKeyTheCodeReadsIsInTheEnglishTable()
        {
            string src = SrcFolder();
            HashSet<string> defined = new HashSet<string>(
                XDocument.Load(Path.Combine(src, "Strings", "strings.en.xaml")).Root.Elements().Select(e => (string)e.Attribute(X + "Key")));

            // IsLiteral first: asking the type of the WPF static field would load WPF.
            var read = typeof(LanguageManager).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral).Select(f => f.GetRawConstantValue()).OfType<string>()
                .Select(k => k + " (LanguageManager)").ToList();
            foreach (string file in SourceFiles(src, "*.cs"))
            {
                read.AddRange(Regex.Matches(File.ReadAllText(file), @"GetDynamicMember\(""([^""]*)""\)")
                    .Select(m => m.Groups[1].Value + " (" + Path.GetFileName(file) + ")"));
            }
            foreach (string file in SourceFiles(src, "*.xaml").Where(f => Path.GetFileName(Path.GetDirectoryName(f)) != "Strings"))
            {
                read.AddRange(Regex.Matches(File.ReadAllText(file), @"\{DynamicResource\s+([\w.]+)\s*\}")
                    .Select(m => m.Groups[1].Value + " (" + Path.GetFileName(file) + ")"));
            }

            Assert.Contains("CenterLogoutConfirm (LanguageManager)", read);
            Assert.Empty(read.Where(r => !defined.Contains(r.Substring(0, r.IndexOf(' ')))).Distinct());
        }

        [Fact]
        public void EveryOtherLanguageTableMergesTheEnglishOne()
        {
            string src = SrcFolder();
            // The tables LanguageManager loads, by the pack addresses written in it.
            var languages = Regex.Matches(File.ReadAllText(Path.Combine(src, "Utils", "LanguageManager.cs")),
                    @"/GarteDor;component/Strings/strings\.([A-Za-z-]+)\.xaml")
                .Select(m => m.Groups[1].Value).Where(l => l != "en").Distinct().ToList();

            Assert.NotEmpty(languages);
            foreach (string language in languages)
            {
                XElement root = XDocument.Load(Path.Combine(src, "Strings", "strings." + language + ".xaml")).Root;
                Assert.Contains(EnglishSource, root.Descendants(P + "ResourceDictionary").Select(d => (string)d.Attribute("Source")));
            }
        }

        [Fact]
        public void TheRegisterDialogsSerialNumberHelpLinkIsAnAddressOnThisMachine()
        {
            Assert.StartsWith("http://localhost/", StringGetter.GetString("URL_RegisterFAQURL"));
        }
    }
}
