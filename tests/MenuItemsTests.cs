/*
 * Checks that every leaf of the tree from MenuItems.GetMenuItems is handled in MainWindow's code,
 * which is read as text from MainWindow.xaml.cs.txt. CollectLeaves walks the tree depth first and
 * checks parent links and names. CaseLabels pulls the case labels out of one handler method.
 * AssertOpens follows a leaf's case to its Click handler and looks for the panel constructed
 * there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RenriTor.ExportRawDataTools;
using Xunit;

namespace ExportRawDataTools.Tests
{
    public class MenuItemsTests
    {
        /// <summary>
        /// MainWindow builds its menu and its tree from GetMenuItems and opens a panel for a leaf
        /// whose name has a case in AddMenuHandler and AddTreeHandler; any other leaf stays inert.
        /// </summary>
        [Fact]
        public void EveryLeafOpensAPanelFromTheMenuAndTheTree()
        {
            var leaves = new List<CommonItem>();
            CollectLeaves(MenuItems.GetMenuItems(), null, leaves);
            var leafNames = leaves.Select(l => l.ItemName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            string window = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MainWindow.xaml.cs.txt"));

            // The label list must equal the leaf list exactly, so a missing, extra or duplicated
            // case fails.
            Assert.Equal(leafNames, CaseLabels(window, "AddMenuHandler"));
            Assert.Equal(leafNames, CaseLabels(window, "AddTreeHandler"));

            // The energy correction stands beside 数据修正, the position analysis under 数据质控.
            var roots = MenuItems.GetMenuItems();
            // These are the only roots without children, in this order.
            Assert.Equal(new[] { "DataEdit", "EditEnergyData" }, roots.Where(r => !r.HasChild).Select(r => r.ItemName));
            Assert.Equal("DataQC", leaves.Single(l => l.ItemName == "LidarPositionAnalyst").Parent.ItemName);
            AssertOpens(window, "EditEnergyData", "EditEnergyDataDialog");
            AssertOpens(window, "LidarPositionAnalyst", "LidarPositionAnalystPanel");
        }

        private static void AssertOpens(string window, string leaf, string panel)
        {
            // This expects the form case "Leaf": menu.Click += Handler; and captures the handler's
            // name.
            string handler = Regex.Match(window, "case \"" + leaf + "\":\\s*menu\\.Click \\+= (\\w+);").Groups[1].Value;
            string body = window.Substring(window.IndexOf("void " + handler + "("));
            // The search stops at the handler's first closing brace, so the panel has to be built
            // before any nested block closes.
            Assert.Contains("new " + panel + "()", body.Substring(0, body.IndexOf("}")));
        }

        private static void CollectLeaves(List<CommonItem> items, CommonItem parent, List<CommonItem> leaves)
        {
            foreach (var item in items)
            {
                // Root items must have a null Parent.
                Assert.Same(parent, item.Parent);
                // WPF takes only identifiers as a Name.
                Assert.Matches("^[A-Za-z_][A-Za-z0-9_]*$", item.ItemName);
                if (item.HasChild)
                {
                    // An item that claims children but has none fails here.
                    Assert.NotEmpty(item.Children);
                    CollectLeaves(item.Children, item, leaves);
                }
                else
                {
                    leaves.Add(item);
                }
            }
        }

        private static string[] CaseLabels(string source, string method)
        {
            string body = source.Substring(source.IndexOf("void " + method + "("));
            // The method body is cut at the next "private void", so the method after it must be
            // declared that way.
            body = body.Substring(0, body.IndexOf("private void", 1));
            return Regex.Matches(body, "case \"(\\w+)\":").Cast<Match>().Select(m => m.Groups[1].Value)
                .OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }
}
