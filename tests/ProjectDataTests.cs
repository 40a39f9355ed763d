/*
 * Tests project data: how SelectionFileMus reads and writes selection files, how EnumEx maps
 * Layers to table names, how ProjectLayoutService stores properties per item, and two ProjectFile
 * calls made through the running shell. In the selection files used here, a block starts with a
 * table name line, lists muids below it, and ends at an empty line. The file lock checks open a
 * file with FileShare.None, which throws if an earlier call still holds the file open.
 * ProjectFileCallTests belongs to the "Shell" collection, so it shares one live shell with the
 * other shell tests and runs one test at a time with them.
 */
using System;
using System.IO;
using System.Linq;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.SharedComponents.Constants;
using LANNOLOR.Welrilio.SysCommonModule.Project;
using LANNOLOR.Welrilio.SysCommonModule.Services;
using Xunit;

namespace Tests
{
    public class SelectionFileTests
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file, so Write() with no lines still returns an
        /// existing file; each argument goes on its own line.
        /// </summary>
        private static string Write(params string[] lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void ReadTakesTheMuidsOfTheLayersBlock()
        {
            // Two blocks, each headed by its table name; the empty line ends the node block before
            // the link block starts.
            string file = Write("msm_Node", "N1", "N2", "", "msm_Link", "L1", "L2", "L3");
            // The keys come out untyped and in no fixed order, so they are cast to string and
            // sorted before comparing.
            Assert.Equal(new[] { "L1", "L2", "L3" }, SelectionFileMus.Read(file, Layers.Link).Selections.Keys.Cast<string>().OrderBy(k => k));
            Assert.Equal(new[] { "N1", "N2" }, SelectionFileMus.Read(file, Layers.Node).Selections.Keys.Cast<string>().OrderBy(k => k));
            // A layer that has no block in the file gives an empty selection, not an error.
            Assert.Empty(SelectionFileMus.Read(file, Layers.Catchment).Selections);
        }

        [Fact]
        public void ReadOfAnyLayerTakesTheLayerNamedOnTheFirstLine()
        {
            // The leading empty line is skipped, and the catchment block that follows is read.
            Assert.Equal(new[] { "C1", "C2" }, SelectionFileMus.Read(Write("", "msm_Catchment", "C1", "C2")).Selections.Keys.Cast<string>().OrderBy(k => k));
            string file = Write("msm_Node", "N1", "N2", "", "msm_Link", "L1", "", "msm_Catchment", "C1");
            // With several blocks in the file, the Read without a layer returns the muids of every
            // block together.
            Assert.Equal(new[] { "C1", "L1", "N1", "N2" }, SelectionFileMus.Read(file).Selections.Keys.Cast<string>().OrderBy(k => k));
            // Opening with FileShare.None throws if Read left its handle open, so this line checks
            // that the file was released.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            // A first line that names no known table makes Read throw ArgumentException.
            Assert.Throws<ArgumentException>(() => SelectionFileMus.Read(Write("no_such_table", "X1")));
        }

        [Fact]
        public void ALaterCallClosesTheFileThatAnEarlierCallLeftOpen()
        {
            // created and opened are kept so they can be checked afterwards; the file passed to
            // Write is a throwaway.
            string created = Write(), opened = Write("msm_Node", "N1");
            SelectionFileMus.CreateSelectionFileMus(created);
            SelectionFileMus.Write(Write(), new FeatureSelection());
            SelectionFileMus.OpenFileMus(opened);
            SelectionFileMus.Read(opened, Layers.Node);
            // ReadWrite access with FileShare.None fails while any handle to the file is open, so
            // each pass shows that file was closed by the calls above.
            foreach (string file in new[] { created, opened })
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void EnumExMapsLayersToTheirTableNamesAndBack()
        {
            // GetLayerTableName and GetValueFromDescription are lookups in opposite directions
            // between a Layers value and its table name.
            Assert.Equal("mw_Pipe", EnumEx.GetLayerTableName(Layers.Pipe));
            Assert.Equal(Layers.PumpStation, EnumEx.GetValueFromDescription<Layers>("mw_PumpStation"));
            Assert.Equal(DBTypes.Spatialite, EnumEx.GetValueFromDescription<DBTypes>("Spatialite"));
            // A type argument that is not an enum makes the lookup throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => EnumEx.GetValueFromDescription<string>("msm_Node"));
        }
    }

    public class ProjectLayoutServiceTests
    {
        [Fact]
        public void PropertiesAreStoredPerItemAndOverwritten()
        {
            var layout = new ProjectLayoutService();
            layout.AddModuleProperty("Map", "Zoom", 2);
            // A second value for the same item and key replaces the first, so Zoom reads 3.
            layout.AddModuleProperty("Map", "Zoom", 3);
            layout.AddModuleProperty("Map", "Visible", true);
            Assert.Equal(3, layout.GetProperty("Map", "Zoom"));
            // An unknown key reads as null, not as an exception.
            Assert.Null(layout.GetProperty("Map", "Scale"));
            Assert.Equal(new[] { "Visible", "Zoom" }, layout.GetAllProperties("Map").Keys.OrderBy(k => k));

            // For an unknown item, GetAllProperties returns a dictionary that the service does not
            // keep, so adding to it stores nothing.
            layout.GetAllProperties("Chart").Add("Zoom", 1);
            Assert.Null(layout.GetProperty("Chart", "Zoom"));
            // An empty item name or a null property name throws a plain Exception; Assert.Throws
            // needs the exact type, so a subclass would fail these checks.
            Assert.Throws<Exception>(() => layout.AddModuleProperty("", "Zoom", 1));
            Assert.Throws<Exception>(() => layout.AddModuleProperty("Map", null, 1));

            // Clear removes every item, not only the items' properties.
            layout.Clear();
            Assert.Empty(layout.LayoutItems);
        }
    }

    [Collection("Shell")]
    public class ProjectFileCallTests
    {
        private readonly ShellFixture _shell;

        public ProjectFileCallTests(ShellFixture shell) { _shell = shell; }

        [Fact]
        public void SwithModelAndUpdateDBInfoChangeTheOpenProjectAndItsFile()
        {
            // WriteProject writes a SpatiaLite project with CollectionSystem=True, so the asserts
            // below show that both calls took effect.
            string file = ProjectLifeTests.WriteProject("calls");
            _shell.Open(file);
            var projectFile = _shell.StatusManager.ProjFile;
            // ProjFile lives on the shell's UI thread, so each call goes through Ui, which invokes
            // it there.
            _shell.Ui(() => projectFile.SwithModel(true));
            _shell.Ui(() => projectFile.UpdateDBInfo((int)DBTypes.Postgres, "dbhost", "network", "engineer", "secret", 5555, null));
            var data = _shell.Service<IProjectFileOperations>().ProjectRootNodeData.ModuleData;
            Assert.True(data.WaterDistribute);
            Assert.False(data.CollectionSystem);

            // Saving writes the ModuleData now held by the project back to the file as Key=Value
            // lines, including the Postgres settings and the switched model flags.
            _shell.Click("Save project to the database");
            string[] lines = File.ReadAllLines(file);
            foreach (string line in new[] { "ModuleData.DBType=Postgres", "ModuleData.ServerName=dbhost", "ModuleData.DBName=network", "ModuleData.UserName=engineer", "ModuleData.Port=5555", "ModuleData.WaterDistribute=True", "ModuleData.CollectionSystem=False" })
                Assert.Contains(line, lines);
        }
    }
}
