/*
 * Checks that every resource key the plug-in's source looks up is defined in the shipped language
 * dictionaries. It reads the x:Key of each top-level element in the two copied XAML dictionaries.
 * It then finds the source tree by climbing from the test output folder and runs each KeyUses
 * pattern over every .cs and .xaml file. Every captured key must be among the shipped ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace CheckPoint.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// Every key that the plug-in's code and markup look up, the way it names them.
        /// </summary>
        private static readonly Regex[] KeyUses =
        {
            new Regex("\"([\\w.]+)\"\\.FindResource\\(\\)"),
            new Regex("(?:FindResource|FindLanguageResource)\\(\"([\\w.]+)\"\\)"),
            new Regex("(?:TabName|TitleText|AttachDesc) = \"(\\w+)\""),
            new Regex("RangeValidation\\([^\"]*\"(\\w+)\""),
            new Regex("\\{DynamicResource ([\\w.]+)\\}")
        };

        [Fact]
        public void TheLanguageFilesHoldEveryKeyTheCodeLooksUp()
        {
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
            var shipped = new[] { "CUCheckPoint", "CUBackupManagement" }
                .SelectMany(name => XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", name + ".xaml")).Root.Elements())
                .Select(e => (string)e.Attribute(xaml + "Key")).ToList();
            var src = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders until one holds src/Language, so the source tree is found from
            // wherever the build output sits.
            while (!Directory.Exists(Path.Combine(src.FullName, "src", "Language")))
            {
                src = src.Parent;
            }
            var keys = Directory.GetFiles(Path.Combine(src.FullName, "src"), "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"))
                .SelectMany(f => KeyUses.SelectMany(r => r.Matches(File.ReadAllText(f)).Cast<Match>()))
                .Select(m => m.Groups[1].Value).Concat(new[] { "999119250" }).Distinct().ToList();

            // Guards the next check: if the patterns matched nothing, the Except below would be
            // empty and pass trivially.
            Assert.Contains("ExportPassVehicleHeaders", keys);
            Assert.Empty(keys.Except(shipped));
        }
    }
}
