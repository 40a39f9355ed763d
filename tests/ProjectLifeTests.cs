/*
 * End-to-end tests of the project lifecycle, driven through the running shell's menu items and
 * dialogs: New, Open, Save, Save as, Close, the recent-file list and the window caption. Each test
 * queues dialog answers with ShellFixture.Answer before the Click that opens those dialogs; Click
 * then fails if a dialog went unanswered or an answer was left over. All tests share one shell
 * through the "Shell" collection, so most of them start by closing whatever project an earlier
 * test left open. Other test classes also use WriteProject to make project files in the scratch
 * folder.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.SysCommonModule;
using Xunit;

namespace Tests
{
    [Collection("Shell")]
    public class ProjectLifeTests
    {
        private readonly ShellFixture _shell;

        public ProjectLifeTests(ShellFixture shell) { _shell = shell; }

        /// <summary>A SpatiaLite project file, written the way the project file service reads it.</summary>
        public static string WriteProject(string name, string server = "srv", int port = 5433)
        {
            // The project file and its SpatiaLite database path both sit in the fixture's scratch
            // folder, which the fixture deletes when it is disposed.
            string file = Path.Combine(ShellFixture.Scratch, name + ".amp");
            // One Key=Value line per ModuleData property; the server, name, port and user are also
            // what Open stores in the recent database settings.
            File.WriteAllLines(file, new[]
            {
                "ModuleData.DBType=Spatialite", "ModuleData.DBFilePath=" + Path.Combine(ShellFixture.Scratch, name + ".sqlite"),
                "ModuleData.ServerName=" + server, "ModuleData.DBName=" + name, "ModuleData.Port=" + port,
                "ModuleData.UserName=modeller", "ModuleData.CollectionSystem=True"
            });
            return file;
        }

        /// <summary>
        /// Shell.Text is read on the UI thread, hence Ui.
        /// </summary>
        private string Caption { get { return _shell.Ui(() => _shell.Shell.Text); } }

        [Fact]
        public void NewProjectAnsweredOkIsConnectedModifiedAndEnablesTheProjectCommands()
        {
            // Closing first lets New open only the setup dialog, without the save question a
            // modified project would raise.
            _shell.CloseProject();
            var recorder = new Recorder();
            // Adding the recorder to the root work item lets the event broker deliver the shell's
            // topics to it; it is removed right after New, so it records only that click.
            _shell.Shell.RootWorkItem.Items.Add(recorder);
            string db = Path.Combine(ShellFixture.Scratch, "new.sqlite");
            _shell.Answer(ShellFixture.SetUp(d => { d.DBType = DBTypes.Spatialite; d.DBFilePath = db; }));
            _shell.Click("New");
            _shell.Shell.RootWorkItem.Items.Remove(recorder);
            Assert.DoesNotContain("Layout restore", recorder.Events);

            // The caption shows no file, because there is none yet; the trailing asterisk marks
            // the project as modified.
            Assert.Equal("MIKE URBAN, <No project file> - Base [SpatiaLite, " + db + "]*", Caption);
            Assert.Equal(ConnectionState.Open, _shell.Service<IDataSourceSpatiaLite>().DbConnection.State);
            // The caption is also the assert message, so a failure names the disabled item.
            foreach (string caption in new[] { "Close project", "Save project to the database", "Save as", "Import SOBEK 2 MDB file" })
                Assert.True(_shell.Item(caption).Enabled, caption);

            // Cancelling the setup of another new project leaves no project open.
            _shell.Answer(ShellFixture.Reply(DialogResult.No), ShellFixture.Reply(DialogResult.Cancel));
            _shell.Click("New");
            // Afterwards the earlier project is gone too: the caption has no file part and Close
            // project is disabled.
            Assert.Equal("MIKE URBAN", Caption);
            Assert.False(_shell.Item("Close project").Enabled);

            // A database that fails to open is reported after the wait form is gone.
            _shell.Answer(ShellFixture.SetUp(d => { d.DBType = DBTypes.Postgres; d.ServerName = "localhost"; d.Port = 5432; d.UserName = "postgres"; d.Password = ""; }),
                ShellFixture.Reply(DialogResult.OK), ShellFixture.Reply(DialogResult.OK));
            // Three answers are queued: the setup with an empty password, then OK for each of two
            // later dialogs; Click fails if a different number of dialogs opens.
            _shell.Click("New");
            // Application.OpenForms is read on the UI thread; no open form may still carry the
            // wait caption.
            Assert.DoesNotContain("Please wait", _shell.Ui(() => Application.OpenForms.Cast<Form>().Select(f => f.Text).ToArray()));
        }

        [Fact]
        public void OpenReadsTheFileConnectsItsDatabaseAndRemembersIt()
        {
            // WriteProject's defaults give server srv, port 5433 and user modeller, the values
            // checked in the recent settings below.
            string file = WriteProject("opened");
            // Another module's root node, registered in the module's work item: reading the file
            // registers it afresh, once.
            var recorder = new ModuleRootRecorder();
            _shell.Controller.WorkItem.Items.Add(recorder);
            _shell.Open(file);

            // For SpatiaLite the bracket holds the database file path; there is no asterisk
            // because nothing changed since the file was read.
            Assert.Equal("MIKE URBAN, " + file + " - Base [SpatiaLite, " + Path.Combine(ShellFixture.Scratch, "opened.sqlite") + "]", Caption);
            Assert.Equal(ConnectionState.Open, _shell.Service<IDataSourceSpatiaLite>().DbConnection.State);
            Assert.Equal(MUModelOption.MIKEURBAN, _shell.Service<IDataSourceSpatiaLite>().ActiveModel);
            // RecentFileList is a count followed by ;-separated paths, with the newest last.
            Assert.EndsWith(";" + file, Settings.Default.RecentFileList);
            Assert.Equal(new[] { "DBServerName=srv", "DBName=opened", "DBPort=5433", "DBUser=modeller" }, Settings.Default.RecentDBConfig.Cast<string>());
            // The expected order is layout restore, then DataBaseChanged with reason Open on the
            // UI thread (otherwise the recorder appends "off the UI thread"), then ProjectOpened.
            Assert.Equal(new[] { "Layout restore", "DataBaseChanged Open", "ProjectOpened" }, recorder.Events);
            _shell.Controller.WorkItem.Items.Remove(recorder);

            // A new project takes the remembered server, port and user as its defaults.
            ProjectModuleSelectionData offered = null;
            // Yes answers the first dialog; the second answer takes the setup object shown in the
            // property grid and cancels, so no new project is made.
            _shell.Answer(ShellFixture.Reply(DialogResult.Yes), f => { offered = (ProjectModuleSelectionData)ShellFixture.Controls<PropertyGrid>(f).Single().SelectedObject; f.DialogResult = DialogResult.Cancel; });
            _shell.Click("New");
            Assert.Equal(new object[] { "srv", "opened", 5433, "modeller", true, true },
                new object[] { offered.ServerName, offered.DBName, offered.Port, offered.UserName, offered.CreateNewDB, offered.CollectionSystem });
        }

        [Fact]
        public void SaveAsWritesTheProjectThatOpensAgainWithTheSameSettings()
        {
            // Server1 and port 6000 differ from the defaults, so the settings read back later can
            // only have come from the copy.
            _shell.Open(WriteProject("original", "server1", 6000));
            var split = ShellFixture.Controls<SplitContainer>(_shell.Shell).First();
            // This splitter position must travel into the saved file as a layout line.
            _shell.Ui(() => split.SplitterDistance = 200);
            string copy = Path.Combine(ShellFixture.Scratch, "copy.amp");
            _shell.Answer(ShellFixture.ChooseFile(copy));
            _shell.Click("Save as");
            Assert.Contains("Layout|ShellSplitter|SplitterDistance=200", File.ReadAllLines(copy));
            Assert.EndsWith(";" + copy, Settings.Default.RecentFileList);

            // The splitter is moved away first, so reading 200 after Open shows the layout came
            // from the file.
            _shell.Ui(() => split.SplitterDistance = 300);
            _shell.Open(copy);
            Assert.Equal(200, _shell.Ui(() => split.SplitterDistance));
            var data = _shell.Service<IProjectFileOperations>().ProjectRootNodeData.ModuleData;
            // The file from WriteProject has no WaterDistribute line, and the copy reads it back
            // as false.
            Assert.Equal(new object[] { DBTypes.Spatialite, "server1", 6000, "original", "modeller", true, false },
                new object[] { data.DBType, data.ServerName, data.Port, data.DBName, data.UserName, data.CollectionSystem, data.WaterDistribute });
            Assert.Contains("MIKE URBAN, " + copy + " - Base", Caption);
        }

        [Fact]
        public void SaveOfANewProjectAsksForAFileAndClearsTheModifiedMark()
        {
            _shell.CloseProject();
            _shell.Answer(ShellFixture.SetUp(d => { d.DBType = DBTypes.Spatialite; d.DBFilePath = Path.Combine(ShellFixture.Scratch, "saved.sqlite"); }));
            _shell.Click("New");
            // Cancelling Save as leaves the project modified, which the asterisk and
            // ProjectModified both show.
            _shell.Answer(ShellFixture.Reply(DialogResult.Cancel));
            _shell.Click("Save as");
            Assert.True(_shell.StatusManager.ProjectModified);
            Assert.EndsWith("*", Caption);

            string file = Path.Combine(ShellFixture.Scratch, "saved.amp");
            _shell.Answer(ShellFixture.ChooseFile(file));
            // A project without a file has Save ask for one through a file dialog; once the file
            // is written, the asterisk is gone and the caption ends with the database bracket.
            _shell.Click("Save project to the database");
            Assert.True(File.Exists(file));
            Assert.False(_shell.StatusManager.ProjectModified);
            Assert.EndsWith("]", Caption);
        }

        [Fact]
        public void ClosingAModifiedProjectAsksFirstAndCancelKeepsItAndTheWindow()
        {
            _shell.CloseProject();
            _shell.Answer(ShellFixture.SetUp(d => { d.DBType = DBTypes.Spatialite; d.DBFilePath = Path.Combine(ShellFixture.Scratch, "closing.sqlite"); }));
            _shell.Click("New");

            // Cancel on the save question keeps the project open and modified.
            _shell.Answer(ShellFixture.Reply(DialogResult.Cancel));
            _shell.Click("Close project");
            Assert.EndsWith("*", Caption);

            // Yes to saving, then Cancel in its Save As dialog, keeps the project too.
            _shell.Answer(ShellFixture.Reply(DialogResult.Yes), ShellFixture.Reply(DialogResult.Cancel));
            _shell.Click("Close project");
            Assert.EndsWith("*", Caption);

            // Closing the main window asks the same question; Cancel keeps both the window and the
            // project.
            _shell.Answer(ShellFixture.Reply(DialogResult.Cancel));
            _shell.Do(() => _shell.Shell.Close());
            Assert.True(_shell.Ui(() => _shell.Shell.Visible));
            Assert.True(_shell.Item("Close project").Enabled);

            // No discards the changes: the SpatiaLite connection becomes null and every project
            // command is disabled again.
            _shell.Answer(ShellFixture.Reply(DialogResult.No));
            _shell.Click("Close project");
            Assert.Equal("MIKE URBAN", Caption);
            Assert.Null(_shell.Service<IDataSourceSpatiaLite>().DbConnection);
            foreach (string caption in new[] { "Close project", "Save project to the database", "Save as", "Import SOBEK 2 MDB file" })
                Assert.False(_shell.Item(caption).Enabled, caption);
        }

        [Fact]
        public void RecentFilesKeepTheLastOpenedFilesOnceEachAndOpenOnAClick()
        {
            // The fixture seeded "2;kept;gone", and loading dropped the missing file and
            // recounted, leaving "1;kept".
            Assert.Equal("1;" + _shell.KeptRecentFile, _shell.RecentFileListAtLoad);

            string[] files = Enumerable.Range(1, 6).Select(i => WriteProject("recent" + i)).ToArray();
            foreach (string file in files.Concat(new[] { files[2] }))
                _shell.Ui(() => _shell.Controller.UpdateRecentFileList(file));
            // Trace: the kept file and files[0] fall off as the oldest once the list holds five
            // entries; then the repeated files[2] moves from the middle to the end instead of
            // appearing twice.
            string[] expected = { files[1], files[3], files[4], files[5], files[2] };
            Assert.Equal(expected.Length + ";" + string.Join(";", expected), Settings.Default.RecentFileList);
            var menu = (ToolStripDropDownItem)_shell.Item("Most recent files");
            // The menu shows file names only, in list order.
            Assert.Equal(expected.Select(Path.GetFileName), _shell.Ui(() => menu.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray()));

            _shell.CloseProject();
            // recent4.amp is files[3]; clicking it opens that file and moves it to the end of the
            // list.
            _shell.Click("recent4.amp");
            Assert.StartsWith("MIKE URBAN, " + files[3] + " - Base", Caption);
            Assert.EndsWith(";" + files[3], Settings.Default.RecentFileList);

            // A listed file deleted since is reported, and the application goes on.
            File.Delete(files[4]);
            // OK closes the message about the missing file; afterwards no project is open.
            _shell.Answer(ShellFixture.Reply(DialogResult.OK));
            _shell.Click("recent5.amp");
            Assert.Equal("MIKE URBAN", Caption);
        }

        [Fact]
        public void CaptionNamesThePostGisDatabaseAndFollowsDatabaseCreation()
        {
            // For Postgres the caption bracket shows the server and database name instead of a
            // file path.
            string file = Path.Combine(ShellFixture.Scratch, "postgis.amp");
            File.WriteAllLines(file, new[]
            {
                "ModuleData.DBType=Postgres", "ModuleData.ServerName=localhost", "ModuleData.Port=5432",
                "ModuleData.DBName=postgres", "ModuleData.UserName=postgres", "ModuleData.Password=postgres"
            });
            _shell.Open(file);
            Assert.Equal("MIKE URBAN, " + file + " - Base [PostGIS, localhost, postgres]", Caption);

            var projectFile = _shell.StatusManager.ProjFile;
            // The stored database name changes first; then DataBaseChanged with reason Create is
            // published as another module would, after which the caption shows the new name.
            _shell.Ui(() => projectFile.UpdateDBInfo((int)DBTypes.Postgres, "localhost", "created", "postgres", "postgres", 5432, null));
            _shell.Fire("DataBaseChanged", new DbChangeEventArgs(DBTypes.Postgres, InvokeReason.Create));
            Assert.Equal("MIKE URBAN, " + file + " - Base [PostGIS, localhost, created]", Caption);
        }
    }
}
