// Stand-in for the host program's shell, which is not here: a plain main window that offers the
// module the sites, workspaces and events the real shell offers, and the start of the project.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Welrilio.SysCommonModule;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;

namespace Welrilio.StandInShell
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(ShellForm.Start());
        }
    }

    public class ShellForm : Form
    {
        private const string LayoutItem = "ShellSplitter";
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel("Ready");
        private readonly SplitContainer _split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 330 };

        public WorkItem RootWorkItem { get; private set; }
        public TabbedWorkspace MdiWorkspace { get; private set; }
        public TabbedWorkspace DockWorkspace { get; private set; }

        /// <summary>
        /// Builds the root work item with the host's services, this window with its sites and
        /// workspaces, and loads every module found beside the program, as the host does.
        /// </summary>
        public static ShellForm Start()
        {
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var root = new WorkItem();
            var undoRedo = new UndoRedoManager(root);
            var postGis = new PostGisDataSource();
            root.Services.Add<IDataSourcePostGIS>(postGis);
            root.Services.Add<IDataSourceSpatiaLite>(new SpatiaLiteDataSource());
            root.Services.Add<IAmlUndoRedoManager>(undoRedo);
            root.Services.Add<IDataTableContainer>(new DataTableContainer(root, undoRedo));
            root.Services.Add<IProjectFileOperations>(new ProjectFileOperations(root));
            root.Services.Add<ISetupDataAccessor>(new SetupDataAccessor(root));
            root.Services.Add<IImportFromMDB>(new ImportFromMDB(root));
            root.Items.AddNew<NewProjectSetup>();

            var shell = new ShellForm(root);
            root.Items.Add(shell);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "LANNOLOR.Welrilio.*Module.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => typeof(ModuleInit).IsAssignableFrom(t)))
                    ((ModuleInit)root.Items.AddNew(type)).Load();
            return shell;
        }

        private ShellForm(WorkItem root)
        {
            RootWorkItem = root;
            Text = "Welrilio";
            Size = new Size(1100, 720);

            var appMenu = new ToolStripMenuItem("File");
            var windowMenu = new ToolStripMenuItem("Window");
            windowMenu.DropDownItems.Add("New editor", null, (s, e) => MdiWorkspace.Show(new UserControl { Text = "Editor" }));
            windowMenu.DropDownItems.Add("Map view", null, (s, e) => MdiWorkspace.Show(new MapView()));
            // The host's chart view button.
            windowMenu.DropDownItems.Add("Navigation", null, (s, e) => ((ControlledWorkItem<ModuleController>)root.WorkItems["SysCommonModule"]).Controller.viewChart_ItemClick(s, e));
            var menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { appMenu, windowMenu });
            var quickAccess = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };

            var ribbon = new TabControl { Dock = DockStyle.Top, Height = 70 };
            var homePage = AddPage(ribbon, "Home");
            var editPage = AddPage(ribbon, "Edit");
            var viewsPage = AddPage(ribbon, "Views");

            MdiWorkspace = new TabbedWorkspace { Dock = DockStyle.Fill };
            DockWorkspace = new TabbedWorkspace { Dock = DockStyle.Fill };
            _split.Panel1.Controls.Add(MdiWorkspace);
            _split.Panel2.Controls.Add(DockWorkspace);
            var statusBar = new StatusStrip();
            statusBar.Items.Add(_status);

            Controls.Add(_split);
            Controls.Add(ribbon);
            Controls.Add(quickAccess);
            Controls.Add(menu);
            Controls.Add(statusBar);
            MainMenuStrip = menu;

            root.UIExtensionSites.RegisterSite("RibbonQuickAccessToolbar", new BarLinksHolder(quickAccess));
            root.UIExtensionSites.RegisterSite("RibbonApplicationMenu", new BarLinksHolder(appMenu.DropDown));
            root.UIExtensionSites.RegisterSite("EditPage", editPage);
            root.UIExtensionSites.RegisterSite("ViewsPage", viewsPage);
            foreach (string group in new[] { "ProjectFileGroup", "ManageModelGroup", "ExitGroup" })
            {
                var pageGroup = new RibbonPageGroup(group.Replace("Group", ""));
                homePage.Add(pageGroup);
                root.UIExtensionSites.RegisterSite(group, pageGroup);
            }
            root.Workspaces.Add(MdiWorkspace, "ShellMdiContentWorkspace");
            root.Workspaces.Add(DockWorkspace, "DockManagerWorkspace");
        }

        private static RibbonPage AddPage(TabControl ribbon, string title)
        {
            var page = new RibbonPage { Dock = DockStyle.Fill };
            var tab = new TabPage(title);
            tab.Controls.Add(page);
            ribbon.TabPages.Add(tab);
            return page;
        }

        [CommandHandler("ExitCommand")]
        public void OnExit(object sender, EventArgs e)
        {
            Close();
        }

        [EventSubscription("topic://Shell/UpdateShellCaption", ThreadOption.UserInterface)]
        public void OnUpdateShellCaption(object sender, DataEventArgs<string> e)
        {
            Text = e.Data;
        }

        /// <summary>Shows the status and passes it on to the log.</summary>
        [EventSubscription("StatusUpdate", ThreadOption.UserInterface)]
        public void OnStatusUpdate(object sender, StatusInfoEventArgs e)
        {
            _status.Text = e.Message;
            RootWorkItem.EventTopics["AddLogInfo"].Fire(this, new EventArgs<LogViewInfo>(new LogViewInfo(e.Severity, e.Message)), null, PublicationScope.Global);
        }

        /// <summary>
        /// Plays the host's map, which fires MapInitialized with the reason of the change once it
        /// has loaded the database that a project opened, created or imported.
        /// </summary>
        [EventSubscription("DataBaseChanged", ThreadOption.UserInterface)]
        public void OnDataBaseChanged(object sender, DbChangeEventArgs e)
        {
            RootWorkItem.EventTopics["MapInitialized"].Fire(this, new EventArgs<InvokeReason>(e.Reason), null, PublicationScope.Global);
        }

        /// <summary>Saves (false) or restores (true) the shell's one layout item, the splitter position.</summary>
        [EventSubscription("topic://Shell/ProjectItemsLayoutRestoreOrSave", ThreadOption.UserInterface)]
        public void OnProjectItemsLayoutRestoreOrSave(object sender, EventArgs<bool> e)
        {
            var layout = RootWorkItem.Services.Get<IProjectFileOperations>().LayoutManager.ItemsLayout;
            if (!e.Data)
                layout[LayoutItem] = new Dictionary<string, object> { { "SplitterDistance", _split.SplitterDistance } };
            else if (layout.ContainsKey(LayoutItem))
                _split.SplitterDistance = Convert.ToInt32(layout[LayoutItem]["SplitterDistance"], CultureInfo.InvariantCulture);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RootWorkItem.EventTopics["ShellFormLoading"].Fire(this, EventArgs.Empty, null, PublicationScope.Global);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            var closing = new CancelEventArgs();
            RootWorkItem.EventTopics["topic://Shell/ShellFormClose"].Fire(this, closing, null, PublicationScope.Global);
            e.Cancel = closing.Cancel;
            base.OnFormClosing(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return BarManager.ProcessShortcut(keyData) || base.ProcessCmdKey(ref msg, keyData);
        }
    }

    /// <summary>The host's map view, the one editor that the single editor style keeps.</summary>
    public class MapView : UserControl
    {
        public MapView() { Text = "Map"; BackColor = Color.Honeydew; }
    }
}
