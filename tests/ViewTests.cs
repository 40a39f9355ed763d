/*
 * Tests the log and navigation views that the module places in the shell's dock workspace, driven
 * through menu items, keyboard shortcuts and the log grid's context menu. Log entries are
 * published through the AddLogInfo topic with ShellFixture.Fire, and the visible rows are then
 * read on the UI thread as the severity and text filters change. Both tests share the running
 * shell of the "Shell" collection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using CABDevExpress.Workspaces;
using DevExpress.XtraBars;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.SysCommonModule.Views.LogView;
using LANNOLOR.Welrilio.SysCommonModule.Views.NavholderView;
using Microsoft.Practices.CompositeUI;
using Xunit;

namespace Tests
{
    [Collection("Shell")]
    public class ViewTests
    {
        private readonly ShellFixture _shell;

        public ViewTests(ShellFixture shell) { _shell = shell; }

        /// <summary>
        /// The views belong to the module's work item, so they are looked up there by name.
        /// </summary>
        private WorkItem Module { get { return _shell.Shell.RootWorkItem.WorkItems["SysCommonModule"]; } }

        [Fact]
        public void ViewLogDocksTheLogWhoseRowsFollowTheFiltersAndProjectClosing()
        {
            var dock = _shell.Shell.DockWorkspace;
            var logView = Module.SmartParts.Get<LogView>("LogView");
            // Two clicks must still leave a single log view in the dock workspace.
            _shell.Click("View log");
            _shell.Click("View log");
            Assert.Equal(1, _shell.Ui(() => dock.SmartParts.Count(p => p == logView)));
            Assert.Equal("Log View", _shell.Ui(() => dock.SelectedTab.Text));

            _shell.Ui(() => dock.Close(logView));
            // Each key is sent with the Control modifier, giving Ctrl, Ctrl+W, Ctrl, Ctrl+L; only
            // the result for Ctrl+L is asserted, and that shortcut must bring the closed view
            // back.
            Assert.True(_shell.Ui(() => new[] { Keys.ControlKey, Keys.W, Keys.ControlKey, Keys.L }.Select(k => BarManager.ProcessShortcut(k | Keys.Control)).ToArray().Last()));
            Assert.Contains(logView, _shell.Ui(() => dock.SmartParts));

            var grid = ShellFixture.Controls<DataGridView>(logView).Single();
            var menu = grid.ContextMenuStrip.Items;
            var severity = menu.OfType<ToolStripComboBox>().Single();
            var search = menu.OfType<ToolStripTextBox>().Single();
            // Cells[1] holds the message text; only rows the filters leave visible are counted.
            Func<string[]> visibleRows = () => _shell.Ui(() => grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => (string)r.Cells[1].Value).ToArray());
            // Clears earlier entries, so only the three published below are counted.
            _shell.Ui(() => menu.OfType<ToolStripMenuItem>().Single(i => i.Text == "Clear all logs").PerformClick());
            _shell.Fire("AddLogInfo", new EventArgs<LogViewInfo>(new LogViewInfo(TraceEventType.Warning, "disk low")));
            _shell.Fire("AddLogInfo", new EventArgs<LogViewInfo>(new LogViewInfo(TraceEventType.Information, "model opened")));
            _shell.Fire("AddLogInfo", new EventArgs<LogViewInfo>(new LogViewInfo(TraceEventType.Error, "import failed")));
            Assert.Equal(3, _shell.Ui(() => grid.Rows.Count));
            // All three rows are in the grid, but before any filter is chosen only the Information
            // row is visible.
            Assert.Equal(new[] { "model opened" }, visibleRows());

            _shell.Ui(() => severity.SelectedItem = "Warning");
            Assert.Equal(new[] { "disk low" }, visibleRows());
            // With severity All and the search text FAIL, only "import failed" shows, so the text
            // match ignores case.
            _shell.Ui(() => { severity.SelectedItem = "All"; search.Text = "FAIL"; });
            Assert.Equal(new[] { "import failed" }, visibleRows());
            _shell.Ui(() => search.Text = "");
            Assert.Equal(3, visibleRows().Length);

            // Publishing ProjectClosing empties the log grid.
            _shell.Fire("topic://Shell/ProjectClosing", EventArgs.Empty);
            Assert.Equal(0, _shell.Ui(() => grid.Rows.Count));
            // Changing the filter on the empty grid must not throw.
            _shell.Ui(() => severity.SelectedItem = "Information");
        }

        [Fact]
        public void ViewChartDocksTheNavHolderWithTheLogAsANavBarGroup()
        {
            // Two clicks must still dock exactly one NavholderView.
            _shell.Click("Navigation");
            _shell.Click("Navigation");

            Assert.Single(_shell.Shell.DockWorkspace.SmartParts, p => p is NavholderView);
            // The log view is the only smart part in the nav bar workspace, and the active group
            // carries its title.
            var navBar = (XtraNavBarWorkspace)Module.Workspaces["NavBarWorkspace"];
            Assert.IsType<LogView>(navBar.SmartParts.Single());
            Assert.Equal("Log View", _shell.Ui(() => navBar.ActiveGroup.Text));
        }
    }
}
