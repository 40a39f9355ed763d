/*
 * Drives the module's model commands through the shared shell: an MDB import that succeeds and one
 * that fails, undo and redo from Ctrl keys and from buttons, the single editor style and its
 * storage in the project file, and Ctrl+F11 building a test network database on a local PostgreSQL
 * server. Import opens a project, collects events with a Recorder during the import, answers its
 * dialogs and waits for the commands to return.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.SysCommonModule;
using LANNOLOR.Welrilio.SysCommonModule.Views.LogView;
using Microsoft.Practices.CompositeUI.Commands;
using Npgsql;
using Welrilio.StandInShell;
using Xunit;

namespace Tests
{
    [Collection("Shell")]
    public class ModelTests
    {
        private const string ImportCaption = "Import SOBEK 2 MDB file";
        private readonly ShellFixture _shell;

        public ModelTests(ShellFixture shell) { _shell = shell; }

        /// <summary>Sends the key down (and for Ctrl, up) messages through the module's key filter.</summary>
        private static bool Press(Keys key, int message = 0x0100)
        {
            Message m = Message.Create(IntPtr.Zero, message, (IntPtr)(int)key, IntPtr.Zero);
            return ((IMessageFilter)new InterceptKeys()).PreFilterMessage(ref m);
        }

        private bool WithCtrl(Keys key)
        {
            // Ctrl is released in finally, so a failing key press does not leave it held for later
            // tests. Only the key's own result is returned.
            return _shell.Ui(() => { Press(Keys.ControlKey); try { return Press(key); } finally { Press(Keys.ControlKey, 0x0101); } });
        }

        private Recorder Import(string mdbContent)
        {
            _shell.Open(ProjectLifeTests.WriteProject("imported"));
            var recorder = new Recorder();
            _shell.Shell.RootWorkItem.Items.Add(recorder);
            string mdb = Path.Combine(ShellFixture.Scratch, "model.mdb");
            File.WriteAllText(mdb, mdbContent, Encoding.ASCII);
            // The answers go to the dialogs in the order they are expected to appear: the file
            // chooser first, then a Yes.
            _shell.Answer(ShellFixture.ChooseFile(mdb), ShellFixture.Reply(DialogResult.Yes));
            _shell.Click(ImportCaption);
            // The import counts as finished once its own button, Open and Most recent files are
            // all enabled again.
            _shell.WaitFor(() => _shell.Item(ImportCaption) != null && _shell.Item(ImportCaption).Enabled && _shell.Item("Open").Enabled && _shell.Item("Most recent files").Enabled);
            _shell.Shell.RootWorkItem.Items.Remove(recorder);
            Assert.Equal(System.Data.ConnectionState.Open, _shell.Service<IDataSourceSpatiaLite>().DbConnection.State);
            return recorder;
        }

        [Fact]
        public void ImportReopensTheDatabaseAndReportsTheChange()
        {
            var recorder = Import("\0\0\0\0Standard Jet DB\0 tables");
            Assert.Contains("DataBaseChanged Import", recorder.Events);
            Assert.DoesNotContain("Layout restore", recorder.Events);
            Assert.Contains("Imported " + Path.Combine(ShellFixture.Scratch, "model.mdb"), ((ImportFromMDB)_shell.Service<IImportFromMDB>()).Calls);
        }

        [Fact]
        public void FailedImportIsReportedAndLeavesTheProjectUsable()
        {
            var recorder = Import("not an access database");
            var grid = ShellFixture.Controls<DataGridView>(_shell.Controller.WorkItem.SmartParts.Get<LogView>("LogView")).Single();
            _shell.WaitFor(() => grid.Rows.Cast<DataGridViewRow>().Any(r => ((string)r.Cells[1].Value).StartsWith("Database import failed")));
            Assert.DoesNotContain("DataBaseChanged Import", recorder.Events);
            Assert.True(_shell.Item("Close project").Enabled);
        }

        [Fact]
        public void UndoAndRedoReachTheManagerFromTheKeysAndTheButtons()
        {
            var manager = (UndoRedoManager)_shell.Service<IAmlUndoRedoManager>();
            // The manager is shared by every test on the shell, so its earlier calls are cleared.
            manager.Calls.Clear();
            Assert.True(WithCtrl(Keys.Z));
            Assert.True(WithCtrl(Keys.Y));
            // Ctrl+X is not taken by the filter, so it returns false.
            Assert.False(WithCtrl(Keys.X));

            // The data module enables the commands once there is something to undo.
            var commands = _shell.Controller.WorkItem.Commands;
            // The commands are disabled at load, so they are enabled only for these clicks and
            // disabled again for the tests that follow.
            _shell.Ui(() => commands["Undo"].Status = commands["Redo"].Status = CommandStatus.Enabled);
            _shell.Click("Undo");
            _shell.Click("Redo");
            _shell.Ui(() => commands["Undo"].Status = commands["Redo"].Status = CommandStatus.Disabled);
            Assert.Equal(new[] { "Undo", "Redo", "Undo", "Redo" }, manager.Calls);
        }

        [Fact]
        public void SingleEditorStyleIsStoredInTheProjectAndClosesAllButTheMap()
        {
            _shell.Open(ProjectLifeTests.WriteProject("editors"));
            var mdi = _shell.Shell.MdiWorkspace;
            var map = new MapView();
            _shell.Ui(() => { mdi.Show(map); mdi.Show(new UserControl()); mdi.Show(new UserControl()); });

            _shell.Click("Multiple editors");
            Assert.Equal(new object[] { map }, _shell.Ui(() => mdi.SmartParts.ToArray()));
            var rootData = (ProjectRootData)_shell.StatusManager.ProjFile.RootNode.BackNodeProjectData;
            Assert.True(rootData.GlobalOptions.SingleEditorStyle);
            string saved = Path.Combine(ShellFixture.Scratch, "editors-saved.amp");
            _shell.Answer(ShellFixture.ChooseFile(saved));
            _shell.Click("Save as");
            Assert.Contains("GlobalOptions.SingleEditorStyle=True", File.ReadAllLines(saved));

            _shell.Click("Multiple editors");
            Assert.False(rootData.GlobalOptions.SingleEditorStyle);
            // The map is closed so that later tests start with an empty editor workspace.
            _shell.Ui(() => mdi.Close(map));
        }

        [Theory]
        [InlineData(MUModelOption.MIKEURBAN, "400NodesLinksCatchsDB_CS", "msm_Node", "msm_Link", "msm_Catchment")]
        [InlineData(MUModelOption.MIKEURBANWATERDISTRIBUTION, "400NodesLinksCatchsDB_WD", "mw_Junction", "mw_Pipe", "mw_PumpStation")]
        public void CtrlF11BuildsTheTestNetworkDatabase(MUModelOption model, string database, string nodes, string links, string polygons)
        {
            // The database is dropped with FORCE, which ends any sessions on it, so the build
            // always starts from nothing.
            using (var server = new NpgsqlConnection("Host=localhost;Username=postgres;Password=postgres;Database=postgres"))
            {
                server.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS \"" + database + "\" WITH (FORCE)", server).ExecuteNonQuery();
            }
            _shell.Answer(form =>
            {
                ShellFixture.Controls<NumericUpDown>(form).Single().Value = 20;
                ShellFixture.Controls<TextBox>(form).Single(t => t.Name == "textBoxUserName").Text = "postgres";
                ShellFixture.Controls<TextBox>(form).Single(t => t.Name == "textBoxPassword").Text = "postgres";
                ShellFixture.Controls<ComboBox>(form).Single().SelectedItem = model;
                ShellFixture.Controls<Button>(form).Single(b => b.Text == "OK").PerformClick();
            });
            _shell.Do(() => WithCtrl(Keys.F11));

            // ActiveModel is read back from the data source after the build, and it picks the
            // expected polygon count: 4 for MIKEURBAN, otherwise 1.
            int cells = _shell.Service<IDataSourcePostGIS>().ActiveModel == MUModelOption.MIKEURBAN ? 2 * 2 : 1;
            using (var db = new NpgsqlConnection("Host=localhost;Username=postgres;Password=postgres;Database=" + database))
            {
                db.Open();
                Func<string, long> count = sql => (long)new NpgsqlCommand(sql, db).ExecuteScalar();
                Assert.Equal(new long[] { 400, 380, cells, 1 }, new[]
                {
                    count("SELECT count(*) FROM " + nodes), count("SELECT count(*) FROM " + links), count("SELECT count(*) FROM " + polygons),
                    count("SELECT count(*) FROM " + links + " WHERE _FromNodeID = '20' AND _ToNodeID = '21' AND ST_Length(geometry) = 30")
                });
            }
        }
    }
}
