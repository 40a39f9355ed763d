// Stand-ins for the host program's services that the module calls, which are not here: the
// project file, the table container with its undo/redo manager, the setup accessor, the MDB import,
// the New Project setup form and the tabbed workspaces. Each call they receive is logged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CABDevExpress.SmartPartInfos;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.SharedComponents.SharedProject.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Welrilio.StandInShell
{
    /// <summary>A service that logs each call it receives, as "AddLogInfo".</summary>
    public abstract class LoggingService
    {
        private readonly WorkItem _root;

        protected LoggingService(WorkItem root) { _root = root; }

        public List<string> Calls { get; } = new List<string>();

        protected void Log(string message)
        {
            Calls.Add(message);
            _root.EventTopics["AddLogInfo"].Fire(this, new EventArgs<LogViewInfo>(new LogViewInfo(TraceEventType.Information, message)), null, PublicationScope.Global);
        }
    }

    public class UndoRedoManager : LoggingService, IAmlUndoRedoManager
    {
        private Action<string, string> _waitStart;
        private Action _waitEnd;

        public UndoRedoManager(WorkItem root) : base(root) { }

        public void RegisterWaitUI(Action<string, string> waitStart, Action waitEnd)
        {
            _waitStart = waitStart;
            _waitEnd = waitEnd;
        }

        public void UndoCommand(object command, bool showWait) { Run("Undo", showWait); }
        public void RedoCommand(object command, bool showWait) { Run("Redo", showWait); }
        public void ReadUndoBuffer() { Log("Undo buffer read"); }
        public void ClearUndoRedoBuffer() { Log("Undo/redo buffer cleared"); }

        private void Run(string what, bool showWait)
        {
            if (showWait && _waitStart != null) _waitStart(what, what + " in progress...");
            try { Log(what); }
            finally { if (showWait && _waitEnd != null) _waitEnd(); }
        }
    }

    public class DataTableContainer : LoggingService, IDataTableContainer
    {
        public DataTableContainer(WorkItem root, IAmlUndoRedoManager undoRedoManager) : base(root)
        {
            UndoRedoManager = undoRedoManager;
        }

        public IDataSource DataSource { get; set; }
        public IAmlUndoRedoManager UndoRedoManager { get; private set; }

        public void SetActiveModel(MUModelOption model, bool reload)
        {
            DataSource.ActiveModel = model;
            Log("Active model: " + model);
        }

        public void RegisterWaitUI(Action<string, string> waitStart, Action waitEnd) { Log("Wait UI registered"); }

        /// <summary>A project can be saved while its database is open or no database is set.</summary>
        public bool CanSaveProject(out string reason)
        {
            reason = DataSource != null && DataSource.DbConnection == null ? "The database is not open." : null;
            return reason == null;
        }
    }

    public class SetupDataAccessor : LoggingService, ISetupDataAccessor
    {
        public SetupDataAccessor(WorkItem root) : base(root) { }

        public void SetMapProjectionString(string projectionString) { Log("Map projection: " + projectionString); }
    }

    /// <summary>
    /// Stand-in for the MDB import: checks that the file is an Access (Jet or ACE) database and
    /// reports its progress; the conversion of its tables is the host's and is not here.
    /// </summary>
    public class ImportFromMDB : LoggingService, IImportFromMDB
    {
        public ImportFromMDB(WorkItem root) : base(root) { }

        public event EventHandler<StatusInfoEventArgs> statusEvent;

        public bool Import(IDataSource dataSource, string mdbFileName)
        {
            byte[] header = new byte[19];
            using (FileStream file = File.OpenRead(mdbFileName))
                file.Read(header, 0, header.Length);
            string format = Encoding.ASCII.GetString(header, 4, 15);
            if (format != "Standard Jet DB" && format != "Standard ACE DB")
                throw new InvalidDataException(mdbFileName + " is not an MDB file.");
            for (int progress = 0; progress <= 100; progress += 50)
                Report("Importing " + Path.GetFileName(mdbFileName), progress);
            Log("Imported " + mdbFileName);
            return true;
        }

        private void Report(string message, int progress)
        {
            if (statusEvent != null)
                statusEvent(this, new StatusInfoEventArgs(message, true, TraceEventType.Information, progress, 100));
        }
    }

    public class ProjectLayoutManager : IProjectLayoutManager
    {
        public Dictionary<string, Dictionary<string, object>> ItemsLayout { get; } = new Dictionary<string, Dictionary<string, object>>();
    }

    /// <summary>A module's project sections, kept as they were read or set.</summary>
    public class ProjectModuleReader : IProjectModuleReader
    {
        private readonly Dictionary<ModuleRootNodeModelType, Dictionary<string, IProjectData>> _data =
            new Dictionary<ModuleRootNodeModelType, Dictionary<string, IProjectData>>();

        public Dictionary<string, IProjectData> GetReadData(ModuleRootNodeModelType modelType)
        {
            Dictionary<string, IProjectData> data;
            return _data.TryGetValue(modelType, out data) ? data : new Dictionary<string, IProjectData>();
        }

        public void SetWriteData(Dictionary<string, IProjectData> data, ModuleRootNodeModelType modelType) { _data[modelType] = data; }
    }

    /// <summary>
    /// The project file in plain text: a line "Section.Property=Value" for each property of the
    /// module selection data and the global options, and "Layout|item|property=value" lines.
    /// </summary>
    public class ProjectFileOperations : LoggingService, IProjectFileOperations
    {
        private const string LayoutPrefix = "Layout|";

        public ProjectFileOperations(WorkItem root) : base(root)
        {
            ProjectModulesReaders = new Dictionary<ProjectFileReaderEnum, IProjectModuleReader>();
            LayoutManager = new ProjectLayoutManager();
            ProjectRootNodeData = new ProjectRootData();
        }

        public ProjectRootData ProjectRootNodeData { get; private set; }
        public Dictionary<ProjectFileReaderEnum, IProjectModuleReader> ProjectModulesReaders { get; private set; }
        public IProjectLayoutManager LayoutManager { get; private set; }

        public void AddModuleLoader(ProjectFileReaderEnum reader) { ProjectModulesReaders[reader] = new ProjectModuleReader(); }

        public void Reset()
        {
            ProjectRootNodeData = new ProjectRootData();
            ProjectModulesReaders.Clear();
            LayoutManager.ItemsLayout.Clear();
        }

        public void Read(string filePath)
        {
            var data = new ProjectRootData();
            LayoutManager.ItemsLayout.Clear();
            foreach (string line in File.ReadAllLines(filePath).Where(l => l.Contains("=")))
            {
                string key = line.Substring(0, line.IndexOf('='));
                string value = line.Substring(key.Length + 1);
                if (key.StartsWith(LayoutPrefix))
                {
                    string[] itemAndProperty = key.Substring(LayoutPrefix.Length).Split('|');
                    if (!LayoutManager.ItemsLayout.ContainsKey(itemAndProperty[0]))
                        LayoutManager.ItemsLayout.Add(itemAndProperty[0], new Dictionary<string, object>());
                    LayoutManager.ItemsLayout[itemAndProperty[0]][itemAndProperty[1]] = value;
                    continue;
                }
                string[] sectionAndProperty = key.Split('.');
                object section = sectionAndProperty[0] == "GlobalOptions" ? (object)data.GlobalOptions : data.ModuleData;
                PropertyInfo property = section.GetType().GetProperty(sectionAndProperty[1]);
                if (property == null)
                    throw new InvalidDataException("Unknown project setting " + key);
                object typed = property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, value)
                    : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(section, value.Length == 0 && property.PropertyType == typeof(string) ? null : typed, null);
            }
            ProjectRootNodeData = data;
            Log("Project file read: " + filePath);
        }

        public void Write(string filePath)
        {
            var lines = new List<string>();
            foreach (var section in new[] { Tuple.Create("ModuleData", (object)ProjectRootNodeData.ModuleData), Tuple.Create("GlobalOptions", (object)ProjectRootNodeData.GlobalOptions) })
                foreach (PropertyInfo property in section.Item2.GetType().GetProperties())
                    lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}.{1}={2}", section.Item1, property.Name, property.GetValue(section.Item2, null)));
            foreach (var item in LayoutManager.ItemsLayout)
                foreach (var property in item.Value)
                    lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}{1}|{2}={3}", LayoutPrefix, item.Key, property.Key, property.Value));
            File.WriteAllLines(filePath, lines);
            Log("Project file written: " + filePath);
        }

        public void SwithModelType(bool isSwitch2WDModel)
        {
            ProjectRootNodeData.ModuleData.WaterDistribute = isSwitch2WDModel;
            ProjectRootNodeData.ModuleData.CollectionSystem = !isSwitch2WDModel;
            Log(isSwitch2WDModel ? "Switched to the water distribution model" : "Switched to the collection system model");
        }
    }

    /// <summary>The New Project setup form: edits the new root node's database and model settings.</summary>
    public class NewProjectSetup
    {
        [EventSubscription("topic://Navigator/NewSetupFormShowing", ThreadOption.UserInterface)]
        public void OnNewSetupFormShowing(object sender, NewProjectFormShowingEventArgs e)
        {
            var rootData = (ProjectRootData)e.RootNode.BackNodeProjectData;
            using (var form = new Form { Text = "New project", Size = new System.Drawing.Size(420, 420), StartPosition = FormStartPosition.CenterParent })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                form.Controls.Add(new PropertyGrid { SelectedObject = rootData.ModuleData, Dock = DockStyle.Fill });
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                e.DialogResult = form.ShowDialog();
            }
            e.ProjectDatas = new Dictionary<string, IProjectData>();
        }
    }

    /// <summary>A workspace that shows each smart part on a tab, titled by its dock info or its text.</summary>
    public class TabbedWorkspace : TabControl, IWorkspace
    {
        private readonly Dictionary<object, TabPage> _pages = new Dictionary<object, TabPage>();

        public ReadOnlyCollection<object> SmartParts { get { return _pages.Keys.ToList().AsReadOnly(); } }

        public void Show(object smartPart)
        {
            TabPage page;
            if (!_pages.TryGetValue(smartPart, out page))
            {
                var control = (Control)smartPart;
                var provider = smartPart as ISmartPartInfoProvider;
                ISmartPartInfo info = provider != null ? provider.GetSmartPartInfo(typeof(DockManagerSmartPartInfo)) : null;
                page = new TabPage(info != null ? info.Title : control.Text);
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                _pages.Add(smartPart, page);
                TabPages.Add(page);
            }
            SelectedTab = page;
        }

        public void Close(object smartPart)
        {
            TabPage page;
            if (!_pages.TryGetValue(smartPart, out page)) return;
            _pages.Remove(smartPart);
            TabPages.Remove(page);
        }
    }
}
