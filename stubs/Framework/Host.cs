// Stand-in for the interface assemblies of the host program that loads the module (its shell and
// its data, navigator, project loader, project node, symbology and shared modules), which are not
// here. Written from the module's callers: the types and members they use, with the plain
// behaviour their names and callers give them. The services themselves are in stubs/Shell.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace LANNOLOR.Welrilio.Infrastructure.Interface
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data) { Data = data; }
        public T Data { get; private set; }
    }

    /// <summary>One row of the log: its severity and message.</summary>
    public class LogViewInfo
    {
        public LogViewInfo(TraceEventType severity, string msg) { Severity = severity; Msg = msg; }
        public TraceEventType Severity { get; private set; }
        public string Msg { get; private set; }
    }

    /// <summary>A workspace that shows views.</summary>
    public interface IViewWorkspace : IWorkspace { }

    /// <summary>Runs the work of one work item.</summary>
    public abstract class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public virtual void Run() { }

        /// <summary>Shows the view of that id (made here the first time) in the named workspace.</summary>
        protected TView ShowViewInWorkspace<TView>(string viewId, string workspaceName)
        {
            TView view = WorkItem.SmartParts.Contains(viewId)
                ? WorkItem.SmartParts.Get<TView>(viewId)
                : WorkItem.SmartParts.AddNew<TView>(viewId);
            WorkItem.Workspaces[workspaceName].Show(view);
            return view;
        }
    }

    /// <summary>A work item that builds its controller in its own items.</summary>
    public class ControlledWorkItem<TController> : WorkItem
    {
        public TController Controller { get; private set; }

        protected internal override void OnBuiltUp()
        {
            Controller = Items.AddNew<TController>();
        }
    }

    public abstract class Presenter<TView> : IDisposable
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public TView View { get; set; }

        public virtual void OnViewReady() { }
        public virtual void OnCloseView() { }

        /// <summary>Closes the view in every workspace that shows it.</summary>
        public void CloseView()
        {
            foreach (IWorkspace workspace in WorkItem.Workspaces.ToList())
                if (workspace.SmartParts.Contains(View))
                    workspace.Close(View);
        }

        public virtual void Dispose()
        {
            if (WorkItem != null)
                WorkItem.Items.Remove(this);
        }
    }
}

namespace LANNOLOR.Welrilio.Infrastructure.Interface.Enum
{
    public enum InvokeReason { Open, Create, Import }
}

namespace LANNOLOR.Welrilio.Infrastructure.Interface.Exceptions
{
    /// <summary>A project file could not be read.</summary>
    public class PfsLoadException : Exception
    {
        public PfsLoadException() : base("The project file could not be read.") { }
    }
}

namespace LANNOLOR.Welrilio.Infrastructure.Interface.Interface
{
    /// <summary>A node of the project tree, holding its section of the project data.</summary>
    public interface IBackNode
    {
        IProjectData BackNodeProjectData { get; set; }
        string NodeSectionName { get; }
        int GetSubNodeCount();
        IBackNode GetSubNode(int index);
    }

    public interface IRootBackNode : IBackNode { }

    /// <summary>The root node of one module's tree.</summary>
    public interface IModuleRootBackNode : IBackNode
    {
        void CheckVersionOfNodes();
        void SetNodesData(Dictionary<string, IProjectData> data);
    }
}

namespace LANNOLOR.Welrilio.Symbology.Interface.Interface
{
    public interface ISymbologyBackNode : IBackNode
    {
        string MapLayerName { get; }
    }
}

namespace LANNOLOR.Welrilio.SharedComponents.BackNode
{
    public abstract class BackNodeBase : IBackNode
    {
        private readonly List<IBackNode> _subNodes = new List<IBackNode>();

        protected BackNodeBase(IBackNode parent)
        {
            Parent = parent;
            InitBackNodeData();
        }

        public IBackNode Parent { get; private set; }
        public IProjectData BackNodeProjectData { get { return NodeProjectData; } set { NodeProjectData = value; } }
        public virtual string NodeSectionName { get { return GetType().Name; } }
        public int GetSubNodeCount() { return _subNodes.Count; }
        public IBackNode GetSubNode(int index) { return _subNodes[index]; }

        protected IProjectData NodeProjectData { get; set; }
        protected abstract void InitBackNodeData();
    }
}

namespace LANNOLOR.Welrilio.SharedComponents.SharedProject.Services
{
    /// <summary>The layout of the project's windows, kept in the project file: item, property, value.</summary>
    public interface IProjectLayoutManager
    {
        Dictionary<string, Dictionary<string, object>> ItemsLayout { get; }
    }
}

namespace LANNOLOR.Welrilio.SharedComponents.Constants
{
    /// <summary>The model's layers, each described by its table name.</summary>
    public enum Layers
    {
        [Description("msm_Node")] Node,
        [Description("msm_Link")] Link,
        [Description("msm_Catchment")] Catchment,
        [Description("mw_Junction")] Junction,
        [Description("mw_Pipe")] Pipe,
        [Description("mw_PumpStation")] PumpStation
    }
}

namespace LANNOLOR.Welrilio.DataModule.Interface.DataConstants
{
    public static class DbTablesAndFields
    {
        /// <summary>The model tables that the data sources create.</summary>
        public enum DbTableNames { msm_Node, msm_Link, msm_Catchment, mw_Junction, mw_Pipe, mw_PumpStation }
    }
}

namespace LANNOLOR.Welrilio.DataModule.Interface.Constants
{
    public static class DataSourceConstants
    {
        /// <summary>The spatial reference of the geometry columns the data sources create.</summary>
        public const int DefaultSrid = 3857;
    }
}

namespace LANNOLOR.Welrilio.ProjectNodeData.Interface
{
    /// <summary>One section of the project data.</summary>
    public interface IProjectData { }

    public enum ProjectFileReaderEnum { DataReader, ModelRunReader }

    public enum ModuleRootNodeModelType { CollectionSystem, InfrastructureManagement, Integrated, Dynamic, Static }
}

namespace LANNOLOR.Welrilio.ProjectNodeData.SetupCommon
{
    public enum DBTypes { Postgres, Spatialite }

    /// <summary>The database and model that a project uses.</summary>
    public class ProjectModuleSelectionData : IProjectData
    {
        public DBTypes DBType { get; set; }
        public string ServerName { get; set; }
        public string DBName { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        [PasswordPropertyText(true)]
        public string Password { get; set; }
        public string DBFilePath { get; set; }
        public bool CollectionSystem { get; set; }
        public bool WaterDistribute { get; set; }
        public bool CreateNewDB { get; set; }
    }
}

namespace LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon
{
    public class ProjectGlobalOptions : IProjectData
    {
        public bool SingleEditorStyle { get; set; }
    }

    /// <summary>The data of the project's root node.</summary>
    public class ProjectRootData : IProjectData
    {
        public ProjectRootData()
        {
            ModuleData = new ProjectModuleSelectionData();
            GlobalOptions = new ProjectGlobalOptions();
        }

        public ProjectModuleSelectionData ModuleData { get; set; }
        public ProjectGlobalOptions GlobalOptions { get; set; }
    }

    /// <summary>Asks the modules to hook their root nodes to the project root.</summary>
    public class HookModuleEventArgs : EventArgs
    {
        public HookModuleEventArgs(IRootBackNode rootNode, ProjectRootData rootData, bool isOpenProjectFile)
        {
            RootNode = rootNode;
            RootData = rootData;
            IsOpenProjectFile = isOpenProjectFile;
        }

        public IRootBackNode RootNode { get; private set; }
        public ProjectRootData RootData { get; private set; }
        public bool IsOpenProjectFile { get; private set; }
    }

    public class OpenOrNewProjectEventArgs : EventArgs
    {
        public OpenOrNewProjectEventArgs(IRootBackNode rootNode, bool isOpen)
        {
            RootNode = rootNode;
            IsOpen = isOpen;
        }

        public IRootBackNode RootNode { get; private set; }
        public bool IsOpen { get; private set; }
    }

    public class ProjectCloseCancelEventArgs : CancelEventArgs
    {
        public bool IsNewSetup { get; set; }
    }
}

namespace LANNOLOR.Welrilio.Navigator.Interface.Services
{
    /// <summary>The New Project setup form is asked to edit the root node's data.</summary>
    public class NewProjectFormShowingEventArgs : EventArgs
    {
        public NewProjectFormShowingEventArgs(IRootBackNode rootNode)
        {
            RootNode = rootNode;
            DialogResult = DialogResult.Cancel;
            ProjectDatas = new Dictionary<string, IProjectData>();
        }

        public IRootBackNode RootNode { get; private set; }
        public DialogResult DialogResult { get; set; }
        public Dictionary<string, IProjectData> ProjectDatas { get; set; }
    }
}

namespace LANNOLOR.Welrilio.ProjectLoaderPFS.Interface
{
    /// <summary>Reads and writes one module's sections of the project file.</summary>
    public interface IProjectModuleReader
    {
        Dictionary<string, IProjectData> GetReadData(ModuleRootNodeModelType modelType);
        void SetWriteData(Dictionary<string, IProjectData> data, ModuleRootNodeModelType modelType);
    }
}

namespace LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service
{
    using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface;
    using LANNOLOR.Welrilio.SharedComponents.SharedProject.Services;

    /// <summary>The project file: what it holds, and reading and writing it.</summary>
    public interface IProjectFileOperations
    {
        ProjectRootData ProjectRootNodeData { get; }
        Dictionary<ProjectFileReaderEnum, IProjectModuleReader> ProjectModulesReaders { get; }
        IProjectLayoutManager LayoutManager { get; }
        void AddModuleLoader(ProjectFileReaderEnum reader);
        void Read(string filePath);
        void Write(string filePath);
        void Reset();
        void SwithModelType(bool isSwitch2WDModel);
    }
}

namespace LANNOLOR.Welrilio.DataModule.Interface.DataType
{
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;

    public enum MUModelOption { MIKEURBAN, MIKEURBANWD, MIKEURBANOPEN, MIKEURBANWATERDISTRIBUTION }

    public class DbChangeEventArgs : EventArgs
    {
        public DbChangeEventArgs(DBTypes dbType, InvokeReason reason) { DbType = dbType; Reason = reason; }
        public DBTypes DbType { get; private set; }
        public InvokeReason Reason { get; private set; }
    }

    /// <summary>A status message, with the progress of the work it reports.</summary>
    public class StatusInfoEventArgs : EventArgs
    {
        public StatusInfoEventArgs(string message, bool addToLog, TraceEventType severity, int progress, int progressMax)
        {
            Message = message;
            AddToLog = addToLog;
            Severity = severity;
            Progress = progress;
            ProgressMax = progressMax;
        }

        public string Message { get; private set; }
        public bool AddToLog { get; private set; }
        public TraceEventType Severity { get; private set; }
        public int Progress { get; private set; }
        public int ProgressMax { get; private set; }
    }
}

namespace LANNOLOR.Welrilio.DataModule.Interface
{
    using LANNOLOR.Welrilio.DataModule.Interface.DataType;

    public interface IScenario
    {
        string Name { get; }
    }

    public interface IScenarioManager
    {
        IScenario ActiveScenario { get; }
    }

    /// <summary>The model database.</summary>
    public interface IDataSource
    {
        IDbConnection DbConnection { get; }
        bool HasWriteAccess { get; }
        string ProjectionString { get; }
        MUModelOption ActiveModel { get; set; }
        IScenarioManager ScenarioManager { get; }
        bool OpenDatabase();
        void CloseDatabase();
        bool EnableWriteAccess();
    }

    public interface IDataSourceSpatiaLite : IDataSource
    {
        string DbFileName { get; set; }
    }

    public interface IDataSourcePostGIS : IDataSource
    {
        string DbServer { get; set; }
        int DbPort { get; set; }
        string DbName { get; set; }
        string DbUsername { get; set; }
        string DbPasswd { get; set; }
        int SRID { get; }
        bool HasConnectionString();
        void CreateDatabase();
        /// <summary>Creates the model tables; an srid below 0 takes the data source's own.</summary>
        void CreateAllTables(int srid, string projectionString, bool dropExisting);
        int ExecuteSqlNonQuery(string sql, Dictionary<string, object> parameters);
        void EnableFastWriteOptmizations();
        void DisableFastWriteOptmizations();
        void DropIndices();
        void AddIndices();
        void DisableSpatialIndices();
        void ReCreateSpatialIndices();
    }
}

namespace LANNOLOR.Welrilio.DataModule.Interface.Services
{
    using LANNOLOR.Welrilio.DataModule.Interface;

    public interface IAmlUndoRedoManager
    {
        void RegisterWaitUI(Action<string, string> waitStart, Action waitEnd);
        void UndoCommand(object command, bool showWait);
        void RedoCommand(object command, bool showWait);
        void ReadUndoBuffer();
        void ClearUndoRedoBuffer();
    }

    /// <summary>The tables of the open model, over its data source.</summary>
    public interface IDataTableContainer
    {
        IDataSource DataSource { get; set; }
        IAmlUndoRedoManager UndoRedoManager { get; }
        void SetActiveModel(MUModelOption model, bool reload);
        void RegisterWaitUI(Action<string, string> waitStart, Action waitEnd);
        bool CanSaveProject(out string reason);
    }

    public interface ISetupDataAccessor
    {
        void SetMapProjectionString(string projectionString);
    }

    public interface IImportFromMDB
    {
        event EventHandler<StatusInfoEventArgs> statusEvent;
        bool Import(IDataSource dataSource, string mdbFileName);
    }
}
