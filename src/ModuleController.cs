/*
 * Drives the shell's project lifecycle and its ribbon. Run installs a keyboard message filter
 * whose callbacks send Ctrl+Z and Ctrl+Y to the undo manager and Ctrl+F11 to a generator of a
 * large test database. It also creates the shared ProjectFile, registers ProjectStatusManager,
 * builds ribbon groups and buttons bound to named commands, and loads the recent-file list from
 * settings. New, Open and recent-file clicks first close the current project through
 * _CloseProject, whose CanProjectClose topic lets subscribers such as OnCanProjectClose veto the
 * close. They then connect a PostGIS or SpatiaLite data source in _TryConnectDB, announce the
 * project through the PreProjcetUpdated, DataBaseChanged and ProjectOpened topics, and enable the
 * project commands with _UpdateCmdMenuItems. MDB import closes the database, runs the import on a
 * task beside an external helper process, and restores menus and the connection in continuations
 * scheduled on the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Utils;
using DevExpress.XtraBars;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Security;
using System.Collections.Specialized;
using System.Globalization;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Welrilio.DataModule.Interface;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.SysCommonModule.Forms;
using LANNOLOR.Welrilio.SysCommonModule.Interface.Services;
using LANNOLOR.Welrilio.SysCommonModule.Project;
using LANNOLOR.Welrilio.SysCommonModule.RootNode;
using LANNOLOR.Welrilio.SysCommonModule.Services;
using LANNOLOR.Welrilio.SysCommonModule.Views.LogView;
using LANNOLOR.Welrilio.SysCommonModule.Views.NavholderView;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using CommandStatus = Microsoft.Practices.CompositeUI.Commands.CommandStatus;
using IViewWorkspace = LANNOLOR.Welrilio.Infrastructure.Interface.IViewWorkspace;

namespace LANNOLOR.Welrilio.SysCommonModule
{
    /// <summary>
    /// The WorkItem property supplies the services, commands, event topics, UI extension sites and
    /// workspaces used throughout. The CompositeUI [CommandHandler] and [EventSubscription]
    /// attributes on the public methods below bind them to the command names and topic names that
    /// AddRibbonItems and other modules use.
    /// </summary>
    public class ModuleController : Infrastructure.Interface.WorkItemController
    {
        #region Private Members

        /// <summary>
        /// Menu items of the recent-file drop-down, oldest first and newest last. Each item's Hint
        /// holds the full path and is the key used for lookup, removal, saving and opening. The
        /// list is created in AddRibbonItems, so the null checks in the recent-file methods cover
        /// calls made before the ribbon is built.
        /// </summary>
        private IList<BarButtonItem> _recentFileItems;

        /// <summary>
        /// The one project-file object of this controller, created in Run before any other step
        /// uses it and handed to ProjectStatusManager. Its RootNode is null while no project is
        /// open, and most handlers test that first.
        /// </summary>
        private ProjectFile _projFile;

        /// <summary>
        /// Check item of the single-editor option; its Checked state is copied into the project's
        /// GlobalOptions when its command runs.
        /// </summary>
        private BarCheckItem _singleEditortSyle;

        /// <summary>
        /// Registered service that holds the modified flag, the shell caption and MDBImportOngoing;
        /// created once in AddServices and shared with other modules.
        /// </summary>
        private ProjectStatusManager _projectStatusManager;
        /// <summary>
        /// Import button. Its Caption doubles as the import state: while it reads "Cancel Import",
        /// a click cancels the running import instead of starting another one.
        /// </summary>
        private BarButtonItem _importMdbMenu;
        /// <summary>
        /// Recent-files sub-menu; disabled together with New and Open for the length of an import.
        /// </summary>
        private BarSubItem _mrfMenu;

        /// <summary>
        /// Fetched at the end of Run; the undo and redo handlers call it whether they are reached
        /// from the ribbon commands or from the Ctrl+Z and Ctrl+Y key filter.
        /// </summary>
        private IAmlUndoRedoManager _undoRedoManager;

        /// <summary>
        /// Shell window, set by the ShellFormLoading subscription and used only as the owner of the
        /// wait form; null until that event fires.
        /// </summary>
        private Form _shellForm;

        #endregion

        #region IModule Members

        /// <summary>
        /// The call order matters. _projFile must exist before AddServices hands it to
        /// ProjectStatusManager, and AddRibbonItems, reached through ExtendMenu, must create the
        /// recent-file items before RemoveNonExistingFilesFromRecentFileList prunes the entries
        /// whose files are gone.
        /// </summary>
        public override void Run()
        { 
            // 拦截非功能键
            var intercept = new InterceptKeys();
            // Both callbacks receive every key the filter passes on and test the key themselves;
            // each returns true only for the combination it acts on.
            InterceptKeys.KeysCallback += CreateMillionRecordsDB; 
            InterceptKeys.KeysCallback += InterceptUndoRedo;
            // Registering the filter with the application lets it inspect messages of this
            // thread's message loop before they are dispatched to a control.
            System.Windows.Forms.Application.AddMessageFilter(intercept);

            _projFile = new ProjectFile(WorkItem);
            AddServices();
            ExtendMenu();
            ExtendToolStrip();
            AddViews();
            RemoveNonExistingFilesFromRecentFileList();

            // Both services get the same pair of callbacks, so long undo/redo or data-table
            // operations show and close the same wait form. Get with true throws when the service
            // is not registered, unlike the plain Get calls elsewhere, which return null.
            _undoRedoManager = WorkItem.Services.Get<IAmlUndoRedoManager>(true);
            _undoRedoManager.RegisterWaitUI(WaitUIStart, WaitUIEnd);
            WorkItem.Services.Get<IDataTableContainer>(true).RegisterWaitUI(WaitUIStart,WaitUIEnd);
        }

        /// <summary>
        /// Called by the registered services when a long operation begins. Caption and message go
        /// straight to the default wait form, which is owned by the shell window once
        /// ShellFormLoading has supplied it.
        /// </summary>
        private void WaitUIStart(string caption,string msg)
        {
            SplashScreenManager.ShowDefaultWaitForm( _shellForm , true, true, caption,msg);
        }

        /// <summary>
        /// Closes the form that SplashScreenManager has open, so start and end calls are expected
        /// in pairs.
        /// </summary>
        private void WaitUIEnd()
        {
            SplashScreenManager.CloseForm();
        }

        /// <summary>
        /// Key callback for the filter. Keys.Equals compares the whole combination, so Ctrl+Z
        /// matches but Ctrl+Shift+Z does not. Ctrl+Z and Ctrl+Y go to the same handlers as the
        /// ribbon Undo and Redo commands and return true; every other key returns false.
        /// </summary>
        bool InterceptUndoRedo(Keys key)
        {
            if (key.Equals(Keys.Z | Keys.Control))
            {
                OnCmdUndo(this, null);
                return true;
            }
            if (key.Equals(Keys.Y | Keys.Control))
            {
                OnCmdRedo(this, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add Services
        /// </summary>
        private void AddServices()
        {
            // Plain Get returns null when no importer service is registered; the status
            // subscription is then skipped.
            IImportFromMDB _importFromMDB = WorkItem.Services.Get<IImportFromMDB>();
            if (_importFromMDB != null)
            {
                _importFromMDB.statusEvent += UpdateImportStatus;
            }

            // AddNew creates the manager and registers it on the root work item under
            // IProjectStatusManager, so every module shares this instance. It receives the project
            // file immediately afterwards.
            _projectStatusManager = WorkItem.RootWorkItem.Services.AddNew<ProjectStatusManager, IProjectStatusManager>();
            _projectStatusManager.ProjFile = _projFile;
        }

        /// <summary>
        /// Extend Menu
        /// </summary>
        private void ExtendMenu()
        {
            AddRibbonItems();
        }
        

        /// <summary>
        /// Extend ToolStrip
        /// </summary>
        private void ExtendToolStrip()
        {
        }

        /// <summary>
        /// Add Views
        /// </summary>
        private void AddViews()
        {
            // Created under the id LogView but not shown; viewLog_ItemClick later finds it by that
            // id and shows it in the docking workspace.
            WorkItem.SmartParts.AddNew<LogView>("LogView");
        }

        private void AddShowNavBarGroups()
        {
            // Returns when either part exists, so "NavLog" is added once only.
            if (WorkItem.SmartParts.Contains("NavLog") || WorkItem.SmartParts.Contains("NavChart"))
            {
                return;
            }

            // The workspace is looked up by name only, so the shell must have registered
            // NavBarWorkspace before this runs.
            IWorkspace navBarWorkspace = WorkItem.Workspaces["NavBarWorkspace"];
            // Add the Navbar to log view to the Shell
            LogView logView = WorkItem.SmartParts.AddNew<LogView>("NavLog");
            navBarWorkspace.Show(logView);
        } 

        
        /// <summary>
        /// add menu event handler here
        /// </summary>
        private void AddRibbonItems()
        {
            // Get references to the ribbon button link lists
            UIExtensionSite quickAccessExtensionSite = WorkItem.UIExtensionSites["RibbonQuickAccessToolbar"];
            // These two sites, like EditPage, ViewsPage, ProjectFileGroup, ManageModelGroup and
            // ExitGroup below, are looked up by name without a Contains check, so the shell must
            // have registered them first.
            UIExtensionSite appMenuExtensionSite = WorkItem.UIExtensionSites["RibbonApplicationMenu"];

            #region add groups

            // Create sites for groups and index by name
            // Add the create groups to the ribbon page extension site 
            RibbonPageGroup dynLinksGroup = new RibbonPageGroup("Undo/redo");
            // Each group is added to its ribbon page and then registered as a named site on the
            // root work item. Items can then be added to the group by name, both here and from
            // other modules.
            WorkItem.UIExtensionSites["EditPage"].Add(dynLinksGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("UndoRedoGroup", dynLinksGroup);


            // Create sites for groups and index by name
            // Add the create groups to the ribbon page view extension site
            dynLinksGroup = new RibbonPageGroup("Views");
            WorkItem.UIExtensionSites["ViewsPage"].Add(dynLinksGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("CommonViewGroup", dynLinksGroup);

            // Create sites for groups and index by name
            // Add the create groups to the ribbon page view extension site
            dynLinksGroup = new RibbonPageGroup("Options");
            WorkItem.UIExtensionSites["ViewsPage"].Add(dynLinksGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("ViewOptionGroup", dynLinksGroup);

            // The site is looked up through this work item after RegisterSite on the root work
            // item, so the registration above has to come first.
            UIExtensionSite dynLinksExtensionSite = WorkItem.UIExtensionSites["UndoRedoGroup"];
            #endregion
            
            #region Undo/redo group
            // Undo and redo start disabled, both on the item and through the command status, which
            // from then on drives Enabled for every link. Each item is added to the group and to
            // the quick-access toolbar, so it has two links.
            BarButtonItem addRibbonUndoItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.EditUndoCaption,
                Hint = Properties.Resources.EditUndoHint,
                Glyph = Properties.Resources.undo,
                LargeGlyph = Properties.Resources.undo,
                Enabled = false
            };

            dynLinksExtensionSite.Add(addRibbonUndoItem);
            quickAccessExtensionSite.Add(addRibbonUndoItem);

            BarButtonItem addRibbonRedoItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.EditRedoCaption,
                Hint = Properties.Resources.EditRedoHint,
                Glyph = Properties.Resources.redo,
                LargeGlyph = Properties.Resources.redo,
                Enabled = false
            };
            dynLinksExtensionSite.Add(addRibbonRedoItem);
            quickAccessExtensionSite.Add(addRibbonRedoItem);


            // Initialize the command status 
            WorkItem.Commands["Undo"].AddInvoker(addRibbonUndoItem, "ItemClick");
            // Initialize the command status 
            WorkItem.Commands["Undo"].Status = CommandStatus.Disabled;


            // Initialize the command status 
            WorkItem.Commands["Redo"].AddInvoker(addRibbonRedoItem, "ItemClick");
            // Initialize the command status 
            WorkItem.Commands["Redo"].Status = CommandStatus.Disabled;
            #endregion

            #region Views group

            #region Log view
            // The shortcut is a two-stroke chord: Ctrl+W, then Ctrl+L. The item is placed in the
            // Views group, the quick-access toolbar and the application menu. AddInvoker makes a
            // click on any of those links run the ViewLog command handled by viewLog_ItemClick.
            BarButtonItem viewRibbonLogItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.ViewLogCaption,
                Hint = Properties.Resources.ViewLogHint,
                Glyph = Properties.Resources.WelrilioLogView,
                LargeGlyph = Properties.Resources.WelrilioLogView,
                ItemShortcut = new BarShortcut(Keys.W |Keys.Control, Keys.L |Keys.Control),
            };
            WorkItem.Commands["ViewLog"].AddInvoker(viewRibbonLogItem, "ItemClick");

            WorkItem.UIExtensionSites["CommonViewGroup"].Add(viewRibbonLogItem);
            quickAccessExtensionSite.Add(viewRibbonLogItem);
            appMenuExtensionSite.Add(viewRibbonLogItem);

            #endregion Log view

            #region Single editor style view
            // Add it to the ribbon interface
            _singleEditortSyle = new BarCheckItem
            {
                Caption = Properties.Resources.ViewOptionsSingleEdtitorCaption,
                Hint = Properties.Resources.ViewOptionsSingleEdtitorHint,
                Glyph = Properties.Resources.WelrilioSingleEditor,
                LargeGlyph = Properties.Resources.WelrilioSingleEditor
            };

            // The singleEditortSyle command is handled by singleEditortSyle_ItemClick; like the
            // log item, the check item appears in three places.
            WorkItem.Commands["singleEditortSyle"].AddInvoker(_singleEditortSyle, "ItemClick");
            WorkItem.UIExtensionSites["ViewOptionGroup"].Add(_singleEditortSyle);
            quickAccessExtensionSite.Add(_singleEditortSyle);
            appMenuExtensionSite.Add(_singleEditortSyle);
            #endregion Single editor style view

            #endregion

            #region File Group

            // Site for the file commands. New and Open stay enabled from the start, while Close,
            // Save and Save As start disabled until _UpdateCmdMenuItems enables them after a
            // project opens.
            UIExtensionSite setupMenuExtensionSite = WorkItem.UIExtensionSites["ProjectFileGroup"];
            #region New
            // Chord Ctrl+F, then Ctrl+N; the Open, Close, Save As and Import items below use the
            // same Ctrl+F prefix with a different second key.
            BarButtonItem fileNewFileMenuItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.FileNewCaption,
                Hint = Properties.Resources.FileNewHint,
                Glyph = Properties.Resources.WelrilioNewFile,
                LargeGlyph = Properties.Resources.WelrilioNewFile,
                ItemShortcut = new BarShortcut(Keys.F |Keys.Control, Keys.N |Keys.Control)
            };
            WorkItem.Commands["NewCommand"].AddInvoker(fileNewFileMenuItem, "ItemClick");
            
            setupMenuExtensionSite.Add(fileNewFileMenuItem);
            quickAccessExtensionSite.Add(fileNewFileMenuItem);
            appMenuExtensionSite.Add(fileNewFileMenuItem);
            #endregion New

            #region Open
            BarButtonItem fileOpenMenuItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.FileOpenCaption,
                Hint = Properties.Resources.FileOpenHint,
                Glyph = Properties.Resources.WelrilioOpen,
                LargeGlyph = Properties.Resources.WelrilioOpen,
                ItemShortcut = new BarShortcut(Keys.F |Keys.Control, Keys.O |Keys.Control),
            };
            WorkItem.Commands["OpenCommand"].AddInvoker(fileOpenMenuItem, "ItemClick");

            setupMenuExtensionSite.Add(fileOpenMenuItem);
            quickAccessExtensionSite.Add(fileOpenMenuItem);
            appMenuExtensionSite.Add(fileOpenMenuItem);
            #endregion Open
            
            #region Close
            BarButtonItem fileCloseMenuItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.FileCloseCaption,
                Hint = Properties.Resources.FileCloseHint,
                Enabled = false,
                Glyph = Properties.Resources.WelrilioClose,
                LargeGlyph = Properties.Resources.WelrilioClose,
                ItemShortcut = new BarShortcut(Keys.F |Keys.Control, Keys.C |Keys.Control),
            };
            // Close starts disabled on both the item and the command; _CloseProject disables it
            // again after each close.
            WorkItem.Commands["CloseCommand"].AddInvoker(fileCloseMenuItem, "ItemClick");
            WorkItem.Commands["CloseCommand"].Status = CommandStatus.Disabled;
            
            setupMenuExtensionSite.Add(fileCloseMenuItem);
            quickAccessExtensionSite.Add(fileCloseMenuItem);
            appMenuExtensionSite.Add(fileCloseMenuItem);
            #endregion Close

            #region Save
            BarButtonItem fileSaveMenuItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.FileSaveCaption,
                Hint = Properties.Resources.FileSaveHint,
                Enabled = false,
                Glyph = Properties.Resources.WelrilioSave,
                LargeGlyph = Properties.Resources.WelrilioSave,
                ItemShortcut = new BarShortcut(Keys.S |Keys.Control),
            };
            WorkItem.Commands["SaveCommand"].AddInvoker(fileSaveMenuItem, "ItemClick");
            WorkItem.Commands["SaveCommand"].Status = CommandStatus.Disabled;
            
            setupMenuExtensionSite.Add(fileSaveMenuItem);
            quickAccessExtensionSite.Add(fileSaveMenuItem);
            appMenuExtensionSite.Add(fileSaveMenuItem);

            // Set Begin Group property of last appearance in appMenuExtensionSite list to create group seperation in app menu. 
            fileSaveMenuItem.Links[fileSaveMenuItem.Links.Count - 1].BeginGroup = true;
            #endregion Save

            #region Save As
            BarButtonItem fileSaveAsMenuItem = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.FileSaveAsCaption,
                Hint = Properties.Resources.FileSaveAsHint,
                Enabled = false,
                Glyph = Properties.Resources.WelrilioSaveAs,
                LargeGlyph = Properties.Resources.WelrilioSaveAs,
                ItemShortcut = new BarShortcut(Keys.F |Keys.Control, Keys.S |Keys.Control),
            };
            WorkItem.Commands["SaveAsCommand"].AddInvoker(fileSaveAsMenuItem, "ItemClick");
            WorkItem.Commands["SaveAsCommand"].Status = CommandStatus.Disabled;
            
            setupMenuExtensionSite.Add(fileSaveAsMenuItem);
            quickAccessExtensionSite.Add(fileSaveAsMenuItem);
            appMenuExtensionSite.Add(fileSaveAsMenuItem);
            #endregion Save As

            #region Most Recent File
            // The sub-menu is registered as the MRFDropDown site on this work item.
            // AddOneRecentFileItem adds nothing until that site exists, so the saved list is
            // loaded only after the registration.
            _mrfMenu = new BarSubItem
            {
                Caption = Properties.Resources.MostRecentFiles,
                Hint = Properties.Resources.MostRecentFiles,
                Glyph = Properties.Resources.WelrilioRecentFiles,
                LargeGlyph = Properties.Resources.WelrilioRecentFiles,
            };
            setupMenuExtensionSite.Add(_mrfMenu);
            WorkItem.UIExtensionSites.RegisterSite("MRFDropDown", _mrfMenu);
            
            #region Add recent file items according to settings
            _recentFileItems = new List<BarButtonItem>();
            // Settings hold the list as a count followed by paths, all separated by ';'. For
            // "2;C:\p\a.amp;C:\p\b.amp" the split gives three parts, the count 2 parses, and the
            // loop adds parts 1 and 2 in stored order, oldest first. An empty setting splits into
            // one empty part, the parse fails and no item is added.
            string[] recentFileListString = Settings.Default.RecentFileList.Split(new char[] { ';' });
            int fileCount = 0;
            if (int.TryParse(recentFileListString[0], out fileCount))
            {
                for (int i = 0; i < fileCount; i++)
                {
                    AddOneRecentFileItem(recentFileListString[i + 1]);
                }
            }
            #endregion
            #endregion Most Recent File
	    
            #region Manage Model Site
		// Import starts disabled and is enabled with the other project commands once a project is
		// open; its link in this group begins a separator group.
		UIExtensionSite analyseMenuExtensionSite = WorkItem.UIExtensionSites["ManageModelGroup"];

            #region Import
            // Add it to the ribbon interface
            _importMdbMenu = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.ModelMDBImportCaption,
                Hint = Properties.Resources.ModelMDBImportHint,
                Enabled = false,
                Glyph = Properties.Resources.WelrilioImport,
                LargeGlyph = Properties.Resources.WelrilioImport,
                ItemShortcut = new BarShortcut(Keys.F |Keys.Control, Keys.I |Keys.Control),
            };
            WorkItem.Commands["ImportCommand"].Status = CommandStatus.Disabled;
            WorkItem.Commands["ImportCommand"].AddInvoker(_importMdbMenu, "ItemClick");

            analyseMenuExtensionSite.Add(_importMdbMenu);
            _importMdbMenu.Links[_importMdbMenu.Links.Count - 1].BeginGroup = true;
            #endregion Import
            #endregion
            
            #region Exit
            // Alt+F4 is a single-stroke shortcut. The Exit item goes only into the exit site, so
            // its last link is its only link, and that link gets the separator.
            UIExtensionSite exitExtensionSite = WorkItem.UIExtensionSites["ExitGroup"];

            BarButtonItem exitBtn = new DevExpress.XtraBars.BarButtonItem
            {
                Caption = Properties.Resources.FileExitCaption,
                Hint = Properties.Resources.FileExitHint,
                Glyph = Properties.Resources.WelrilioExit,
                LargeGlyph = Properties.Resources.WelrilioExit,
                ItemShortcut = new BarShortcut(Keys.F4 | Keys.Alt),
            };
            WorkItem.Commands["ExitCommand"].AddInvoker(exitBtn, "ItemClick");

            exitExtensionSite.Add(exitBtn);
            exitBtn.Links[exitBtn.Links.Count - 1].BeginGroup = true;
            #endregion Exit
            #endregion
        }

        /// <summary>
        /// Show the chart views
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        public void viewChart_ItemClick(object sender, EventArgs e)
        {
            ShowViewInWorkspace<NavholderView>("NavholderView", "DockManagerWorkspace");

            AddShowNavBarGroups(); //these controls need the controller - cannot be added to any workspace, before ModuleController is initialized.
        }

        [EventSubscription("ShellFormLoading", ThreadOption = ThreadOption.Publisher)]
        public void ShellFormLoading(Object sender, EventArgs e)
        {
            // With the Publisher option this runs on the thread that fires the topic. The sender
            // must be the shell form; the cast throws for any other sender.
            _shellForm = (Form)sender;
        }

        /// <summary>
        /// Show the log views
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("ViewLog")]
        public void viewLog_ItemClick(object sender, EventArgs e)
        {
            // Reuses the LogView created in AddViews while it is still registered under that id,
            // otherwise creates a new one, so the id never maps to two views.
            LogView logView = WorkItem.SmartParts.Contains("LogView")
                ? WorkItem.SmartParts.Get<LogView>("LogView")
                : WorkItem.SmartParts.AddNew<LogView>("LogView");

            ReadOnlyCollection<object> currentViews = WorkItem.Workspaces["DockManagerWorkspace"].SmartParts;
            // Show is called only when the view is not already in the docking workspace, so
            // repeated clicks never add it twice.
            if (!currentViews.Contains(logView))
            {
                // add it to the workspace
                WorkItem.Workspaces["DockManagerWorkspace"].Show(logView);
            }
        }

        /// <summary>
        /// change the layout of MDIForm
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("singleEditortSyle")]
        public void singleEditortSyle_ItemClick(object sender, EventArgs e)
        {
            // Without an open project, or with a root whose data is not ProjectRootData, the click
            // changes nothing and the option is not stored.
            if (_projFile.RootNode == null) return;
            ProjectRootData projRootNode = _projFile.RootNode.BackNodeProjectData as ProjectRootData;
            if (projRootNode == null) return;
            projRootNode.GlobalOptions.SingleEditorStyle = _singleEditortSyle.Checked;
            IWorkspace workspace = WorkItem.Workspaces["ShellMdiContentWorkspace"];
            // After the option is stored, every smart part in the MDI content workspace is closed
            // except those whose runtime type is named MapView.
            foreach (var child in workspace.SmartParts)
            {
                if (child.GetType().Name != "MapView")
                    workspace.Close(child);
            }
        }

        /// <summary>
        /// Key callback that builds a synthetic test database in PostgreSQL/PostGIS on exactly
        /// Ctrl+F11. It returns true once the dialog is accepted, whether the build succeeds or an
        /// error is shown, and false for a cancelled dialog or any other key.
        /// </summary>
        public bool CreateMillionRecordsDB(Keys key)
        {
            if (key.Equals(Keys.F11 | Keys.Control))
            {
                int nodeSideCount;
                string dbUserName;
                string dbPasswd;
                MUModelOption model;
                // The form values are copied out before the using block disposes the form; any
                // result other than OK ends the callback here.
                using (CreateDBForm form = new CreateDBForm())
                {
                    DialogResult dialog = form.ShowDialog();
                    if (dialog == DialogResult.OK)
                    {
                        nodeSideCount = form.nodeSideCount;
                        dbUserName = form.DbUsername;
                        dbPasswd = form.DbPasswd;
                        model = form.Model;
                    }
                    else
                    {
                        return false;
                    }
                }
                //更改为当前的数据库。
                var dataSourcePGIS = WorkItem.Services.Get<IDataSourcePostGIS>(true);
                // The outer finally closes the database on every path after the dialog, including
                // errors during setup. The inner catch shows any failure in a message box instead
                // of letting it escape the key callback.
                try
                {
                    try
                    {
                        String strModelType;
                        // Only MIKEURBANWATERDISTRIBUTION gets the suffix WD; every other model,
                        // MIKEURBANWD included, gets CS.
                        if (model == MUModelOption.MIKEURBANWATERDISTRIBUTION)
                            strModelType = "WD";
                        else
                            strModelType = "CS";

                        dataSourcePGIS.CloseDatabase();

                        // The current database is closed before the connection fields change. The
                        // name is the node count followed by fixed text: 100 nodes per side with
                        // the water distribution model gives "10000NodesLinksCatchsDB_WD". Host
                        // and port are fixed to localhost and 5432; only user and password come
                        // from the form.
                        dataSourcePGIS.DbName = nodeSideCount * nodeSideCount + "NodesLinksCatchsDB_" + strModelType;
                        dataSourcePGIS.DbPasswd = dbPasswd;
                        dataSourcePGIS.DbPort = 5432;
                        dataSourcePGIS.DbServer = "localhost";
                        dataSourcePGIS.DbUsername = dbUserName;
                        dataSourcePGIS.CreateDatabase();
                        dataSourcePGIS.OpenDatabase();
                        dataSourcePGIS.CreateAllTables(-1, null, true);
                        //插入数据库！

                        var nCount = nodeSideCount;

                        // The node grid is square: nCount rows of nCount nodes, 30 units apart.
                        int NodesLinksCatchsNum = nCount * nCount;
                        //每边距离！
                        int NodesLinksCatchsSpace = 30;
                        //网格数
                        int NodesLinksCatchsFlatNum =
                            dataSourcePGIS.ActiveModel == MUModelOption.MIKEURBAN ? nCount / 10 : nCount / 20;
                        // The catchment grid has FlatNum squares per side, where FlatNum is
                        // computed from the data source's active model. For MIKEURBAN it is
                        // nCount/10 with square side 300; for any other model it is nCount/20 with
                        // side 600. Both grids therefore span about nCount*30 units: nCount 1000
                        // gives 100 squares of 300 or 50 squares of 600 per side, 30000 units
                        // either way. Integer division gives no catchments when nCount is below 10
                        // or 20.
                        int Nodes2LinksCatchsNum = NodesLinksCatchsFlatNum * NodesLinksCatchsFlatNum;
                        int NodesLinksCatchsOffset = dataSourcePGIS.ActiveModel == MUModelOption.MIKEURBAN ? 300 : 600;
                        //第一个节点的坐标！
                        double LocationX = -70000.0;
                        double LocationY = -1100000.0;
                        //大量插入数据库时提高速度!
                        dataSourcePGIS.EnableFastWriteOptmizations();

                        try
                        {
                            // Spatial and ordinary indices are removed for the bulk insert;
                            // AddIndices and ReCreateSpatialIndices rebuild them after both loops
                            // finish.
                            dataSourcePGIS.DisableSpatialIndices();
                            dataSourcePGIS.DropIndices();
                            //临时坐标！
                            var tempLocationX = LocationX;
                            var tempLocationY = LocationY;
                            int TempLinkNum = 0;
                            for (int i = 0; i < NodesLinksCatchsNum; i++)
                            {
                                // Each new row resets X to the start and moves Y up 30 before the
                                // usual X step, so node 0 lands at (-69970, -1099970). With nCount
                                // 3, nodes 0 to 2 get X values -69970, -69940 and -69910, and node
                                // 3 starts the next row at Y -1099940.
                                if (i % nCount == 0)
                                {
                                    tempLocationX = LocationX;
                                    tempLocationY = tempLocationY + NodesLinksCatchsSpace;
                                }
                                tempLocationX = tempLocationX + NodesLinksCatchsSpace;
                                String insertNodeSQL;
                                switch (model)
                                {
                                    case MUModelOption.MIKEURBAN:
                                    case MUModelOption.MIKEURBANWD:
                                    case MUModelOption.MIKEURBANOPEN:
                                        {
                                            // The node MUID is the loop index, and InvertLevel is
                                            // the column index times 0.1, so column 5 gets 0.5.
                                            // The geometry is a WKT point built with
                                            // ST_GeomFromText in the data source's SRID.
                                            insertNodeSQL = "INSERT INTO msm_Node " +
                                                            "(MUID, AltID, Active, TypeNo, Diameter, InvertLevel, geometry) VALUES " +
                                                            "(" + i + ", 0, " + "1" + ", " + 1 + ", " + 1.5 + ", " + (i % nCount * 0.1) +
                                                            ", " + "ST_GeomFromText('POINT(" + tempLocationX + " " +
                                                            tempLocationY +
                                                            ")', " + dataSourcePGIS.SRID + "))";
                                            int RowNum = dataSourcePGIS.ExecuteSqlNonQuery(insertNodeSQL, null);
                                            //当前节点离上一个节点不为0时，出现连接线！
                                            if (i % nCount != 0)
                                            {
                                                // A link is inserted for every node except the first
                                                // in a row, joining node i-1 to node i. Each row
                                                // therefore gets nCount-1 links, and link MUIDs
                                                // count up from 0 across the whole grid. The line
                                                // runs from the previous node's X to the current X
                                                // at the row's Y, so its length is 30.
                                                insertNodeSQL = "INSERT INTO msm_Link " +
                                                                "(MUID, AltID, Active, TypeNo, Diameter, length, _FromNodeID, _ToNodeID, geometry) VALUES " +
                                                                "(" + (TempLinkNum++) + ", 0, " + "1" + ", " + 1 + ", " + 2 +
                                                                ", " + NodesLinksCatchsSpace + ", " + (i - 1) + ", " + i +
                                                                ", " +
                                                                "ST_GeomFromText('LINESTRING(" + (tempLocationX - NodesLinksCatchsSpace) + " " +
                                                                tempLocationY + ", " + tempLocationX + " " + tempLocationY +
                                                                ")', " + dataSourcePGIS.SRID + "))";
                                                RowNum = dataSourcePGIS.ExecuteSqlNonQuery(insertNodeSQL, null);
                                            }
                                            break;
                                        }
                                    // The water distribution model writes the same layout into the
                                    // junction and pipe tables. The junction MUID is inserted as a
                                    // quoted string and the pipe MUID as a number. Model values
                                    // not named in this switch insert no nodes or links.
                                    case MUModelOption.MIKEURBANWATERDISTRIBUTION:
                                        {
                                            insertNodeSQL = "INSERT INTO mw_Junction " +
                                                            "(MUID, AltID, Active, TypeNo, Elev, Z, geometry) VALUES " +
                                                            "('" + i + "', 0, " + "1" + ", " + 1 + ", " + 1.5 + ", " +
                                                            (i % nCount * 0.1) + ", " +
                                                            "ST_GeomFromText('POINT(" + tempLocationX + " " + tempLocationY +
                                                            ")', " + dataSourcePGIS.SRID + "))";
                                            int RowNum = dataSourcePGIS.ExecuteSqlNonQuery(insertNodeSQL, null);
                                            //当前节点离上一个节点不为0时，出现连接线！
                                            if (i % nCount != 0)
                                            {
                                                insertNodeSQL = "INSERT INTO mw_Pipe " +
                                                                "(MUID, AltID, Active, Diameter, Thickness, _FromNodeID, _ToNodeID, geometry) VALUES " +
                                                                "(" + (TempLinkNum++) + ", 0" + ", " + "1" + ", " + 2 + ", " + 1 +
                                                                ", " + (i - 1) + ", " + i + ", " +
                                                                "ST_GeomFromText('LINESTRING(" + (tempLocationX - NodesLinksCatchsSpace) + " " +
                                                                tempLocationY + ", " + tempLocationX + " " + tempLocationY +
                                                                ")', " + dataSourcePGIS.SRID + "))";
                                                RowNum = dataSourcePGIS.ExecuteSqlNonQuery(insertNodeSQL, null);
                                            }
                                            break;
                                        }
                                }
                            }
                            //插入流域数据库！
                            LocationX = LocationX - NodesLinksCatchsOffset;
                            // The catchment loop starts one square left of and below the node
                            // origin, and on the first pass the row reset adds the offset back.
                            // Square 0 therefore has its lower-left corner at (-70000, -1100000)
                            // and, with offset 300, reaches (-69700, -1099700).
                            var tempLocationX1 = LocationX;
                            var tempLocationY1 = LocationY - NodesLinksCatchsOffset;
                            for (int i = 0; i < Nodes2LinksCatchsNum; i++)
                            {
                                if (i % NodesLinksCatchsFlatNum == 0)
                                {
                                    tempLocationX1 = LocationX;
                                    tempLocationY1 = tempLocationY1 + NodesLinksCatchsOffset;
                                }
                                tempLocationX1 = tempLocationX1 + NodesLinksCatchsOffset;

                                if (model == MUModelOption.MIKEURBAN || model == MUModelOption.MIKEURBANWD || model == MUModelOption.MIKEURBANOPEN)
                                {
                                    String insertNodeSQL;

                                    // Each catchment is a closed ring of five points, the first
                                    // repeated at the end, forming a square with side
                                    // NodesLinksCatchsOffset; the MUID is the loop index.
                                    insertNodeSQL = "INSERT INTO msm_Catchment " +
                                                    "(MUID, AltID, Active, geometry) VALUES " +
                                                    "('" + i + "'," + "'0'" + ", " + "'1" +
                                                    "', " +
                                                    "ST_GeomFromText('POLYGON((" + tempLocationX1 + " " + tempLocationY1 + ", " +
                                                    (tempLocationX1 + NodesLinksCatchsOffset) + " " + tempLocationY1 + ", " +
                                                    (tempLocationX1 + NodesLinksCatchsOffset) + " " +
                                                    (tempLocationY1 + NodesLinksCatchsOffset) + ", " + tempLocationX1 + " " +
                                                    (tempLocationY1 + NodesLinksCatchsOffset) + ", " + tempLocationX1 + " " +
                                                    tempLocationY1 + "))', " + dataSourcePGIS.SRID + "))";
                                    int RowNum = dataSourcePGIS.ExecuteSqlNonQuery(insertNodeSQL, null);
                                }
                                else if (model == MUModelOption.MIKEURBANWATERDISTRIBUTION)
                                {
                                    String insertNodeSQL;
                                    // For the water distribution model the same squares go into
                                    // the pump station table; any other model gets no polygons.
                                    insertNodeSQL = "INSERT INTO mw_PumpStation " +
                                                    "(MUID, AltID, Active, geometry) VALUES " +
                                                    "('" + i + "'," + "'0'" + ", " + "'1" +
                                                    "', " +
                                                    "ST_GeomFromText('POLYGON((" + tempLocationX1 + " " + tempLocationY1 + ", " +
                                                    (tempLocationX1 + NodesLinksCatchsOffset) + " " + tempLocationY1 + ", " +
                                                    (tempLocationX1 + NodesLinksCatchsOffset) + " " +
                                                    (tempLocationY1 + NodesLinksCatchsOffset) + ", " + tempLocationX1 + " " +
                                                    (tempLocationY1 + NodesLinksCatchsOffset) + ", " + tempLocationX1 + " " +
                                                    tempLocationY1 +
                                                    "))', " + dataSourcePGIS.SRID + "))";
                                    int RowNum = dataSourcePGIS.ExecuteSqlNonQuery(insertNodeSQL, null);
                                }
                            }

                            dataSourcePGIS.AddIndices();
                            dataSourcePGIS.ReCreateSpatialIndices();
                        }
                        finally
                        {
                            //加载完恢复设置！
                            dataSourcePGIS.DisableFastWriteOptmizations();
                        }
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show(exp.Message, "Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                finally
                {
#pragma warning disable 618
                    //关闭数据库！
                    dataSourcePGIS.CloseDatabase();
#pragma warning restore 618
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by the ribbon Undo command and the Ctrl+Z key filter, so both follow one path
        /// into the undo manager; Redo below mirrors it for Ctrl+Y.
        /// </summary>
        [CommandHandler("Undo")]
        public void OnCmdUndo(object sender, EventArgs e)
        {
            _undoRedoManager.UndoCommand(null, true);
        }

        [CommandHandler("Redo")]
        public void OnCmdRedo(object sender, EventArgs e)
        {
            _undoRedoManager.RedoCommand(null, true);
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("ImportCommand")]
        public void OnImport_ItemClick(object sender, EventArgs e)
        {
            // The caption distinguishes the two modes. While an import runs it reads "Cancel
            // Import", and a click then kills the helper processes and restores the normal caption
            // and hint instead of starting an import.
            if (_importMdbMenu.Caption == "Cancel Import")
            {
                ShutdownImportProcess();
                _importMdbMenu.Caption
                    = _importMdbMenu.Hint = Properties.Resources.ModelMDBImportCaption;
                return;
            }

            IDataSource dataSource = null;
            var rootNode = _projFile.RootNode;
            if (rootNode == null)
                return;

            // The data source follows the project's database type. A PostGIS source without a
            // connection string, or a SpatiaLite source without a file name, ends the click with
            // no message. Any other type leaves dataSource null and raises the exception below.
            switch (((ProjectRootData)rootNode.BackNodeProjectData).ModuleData.DBType)
            {
                case DBTypes.Postgres:
                    var postGisDS = WorkItem.Services.Get<IDataSourcePostGIS>();
                    if (!postGisDS.HasConnectionString()) return;
                    dataSource = postGisDS;
                    break;
                case DBTypes.Spatialite:
                    var lightDS = WorkItem.Services.Get<IDataSourceSpatiaLite>();
                    if (string.IsNullOrEmpty(lightDS.DbFileName))
                        return;
                    dataSource = lightDS;
                    break;
            }

            if (dataSource == null)
                throw new InvalidOperationException("The project is invalid due to missing data source.");

            var fileDialog = new OpenFileDialog { Filter = "mdb files (*.mdb)|*.mdb", InitialDirectory = "c:\\", Title = "Import MDB" };

            // The helper process starts before the file dialog opens, and cancelling the dialog
            // kills it again. A null result means the helper could not be started, and
            // StartRemoteServer has already told the user.
            var process = StartRemoteServer();
            if (process == null)
                return;

            var fileName = fileDialog.ShowDialog() == DialogResult.OK
                ? fileDialog.FileName
                : null;

            if (fileName == null)
            {
                if (process != null && !process.HasExited)
                    process.Kill();
                return;
            }

            var dr =  MessageBox.Show(Properties.Resources.ImportOverwriteDBTip, "MIKE URBAN", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            // Declining here kills the helper process started above, as cancelling the file dialog does.
            if (dr == DialogResult.No)
            {
                if (!process.HasExited)
                    process.Kill();
                return;
            }

            // Once the overwrite is confirmed, subscribers are told the database is about to
            // change. New, Open, the recent files and the project commands are then disabled, and
            // the shell's connection is closed before the import task starts.
            UpdateImportStatus(null, new StatusInfoEventArgs("Import is about to start", true, TraceEventType.Information, -1, 100));
             WorkItem.EventTopics["DataBaseChanging"].Fire(this, null, null, PublicationScope.Global);

            //Import操作过程中不能再次Import或Close数据库
            _UpdateCmdMenuItems(CommandStatus.Disabled);
            //Import操作过程中不允许打开/新建project
            _UpdateNewOpenRecentFileMenu(CommandStatus.Disabled);

            //close current open database in shell
            dataSource.CloseDatabase();

            var importFromMdb = WorkItem.Services.Get<IImportFromMDB>();
            // Captured here on the UI thread, so the inner task and both continuations can be
            // scheduled back onto it.
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // The task is created unstarted and is started only after both continuations are
            // attached. Its body restarts the helper if it has exited in the meantime. It then
            // blocks on a UI-thread task that switches the button into cancel mode and re-enables
            // only the Import command, which _UpdateCmdMenuItems had just disabled.
            var thread = new Task<bool>(() =>
            {
                if (process == null || process.HasExited)
                    process = StartRemoteServer();
                // This body runs on a pool thread, so the menu caption and command status are set
                // on the UI thread.
                Task.Factory.StartNew(() =>
                {
                    _importMdbMenu.Caption = _importMdbMenu.Hint = "Cancel Import";
                    WorkItem.Commands["ImportCommand"].Status = CommandStatus.Enabled;
                    _projectStatusManager.MDBImportOngoing = true;
                }, System.Threading.CancellationToken.None, TaskCreationOptions.None, uiScheduler).Wait();
                // The bool returned by Import is not inspected; the success continuation runs
                // whenever the task ends without an exception.
                return importFromMdb.Import(dataSource, fileName);
            });

            // Both continuations run on the UI thread. The success continuation waits for the helper
            // process to exit, polling every 500 ms, before reopening the database, so the database
            // file is not touched while the helper may still hold it.
            thread.ContinueWith(_ =>
            {
                while (process != null && !process.HasExited)
                    System.Threading.Thread.Sleep(500);

                _importMdbMenu.Caption = _importMdbMenu.Hint = Properties.Resources.ModelMDBImportCaption;
                dataSource.OpenDatabase();
                var service = WorkItem.Services.Get<ISetupDataAccessor>();
                service.SetMapProjectionString(dataSource.ProjectionString);
                WorkItem.EventTopics["DataBaseChanged"].Fire(this, new DbChangeEventArgs(((ProjectRootData)rootNode.BackNodeProjectData).ModuleData.DBType, InvokeReason.Import), null, PublicationScope.Global);
                _UpdateCmdMenuItems(CommandStatus.Enabled);
                _UpdateNewOpenRecentFileMenu(CommandStatus.Enabled);
                _projectStatusManager.MDBImportOngoing = false;

            }, System.Threading.CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, uiScheduler);

            // On failure the first inner exception's message is reported through
            // UpdateImportStatus, the helper processes are killed, the menus restored and the
            // database reopened. Unlike the success path, this path does not fire DataBaseChanged.
            thread.ContinueWith(task =>
            {
                _importMdbMenu.Caption = _importMdbMenu.Hint = Properties.Resources.ModelMDBImportCaption;
                if (task.Exception != null)
                {
                    var msg = "Database import failed: \r\n" + task.Exception.InnerException.Message;
                    UpdateImportStatus(this, new StatusInfoEventArgs(msg, true, TraceEventType.Error, 101, 100));
                }
                ShutdownImportProcess();
                _UpdateCmdMenuItems(CommandStatus.Enabled);
                _UpdateNewOpenRecentFileMenu(CommandStatus.Enabled);
                dataSource.OpenDatabase();
                _projectStatusManager.MDBImportOngoing = false;
            }, System.Threading.CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, uiScheduler);

            thread.Start();
        }

        private void ShutdownImportProcess()
        {
            // Kills every running process with either name, not only one started here; it runs
            // before each helper start and when an import is cancelled or fails.
            var toClose = Process.GetProcessesByName("LANNOLOR.Welrilio.DataModule.ImportFromMDB");
            foreach (var clProc in toClose)
            {
                if (!clProc.HasExited)
                    clProc.Kill();
            }
            toClose = Process.GetProcessesByName("muiServerManager");
            foreach (var clProc in toClose)
            {
                if (!clProc.HasExited)
                    clProc.Kill();
            }

        }

        private Process StartRemoteServer()
        {
            ShutdownImportProcess();
            // The helper executable is looked for in an x86 folder under the application
            // directory, then in the parent of the application directory. The second path is used
            // even if it does not exist either, leaving Process.Start to fail.
            var exeFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,@"x86\LANNOLOR.Welrilio.DataModule.ImportFromMDB.exe");
            if (!File.Exists(exeFileName))
                exeFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\LANNOLOR.Welrilio.DataModule.ImportFromMDB.exe");
            var startInfo = new ProcessStartInfo(exeFileName)
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            Process process = null;
            try
            {              
                // With UseShellExecute false, a missing executable surfaces as Win32Exception or
                // FileNotFoundException; both show the same message and return null.
                process = Process.Start(startInfo);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show(@"Import mdb is not supported if old MIKE Urban is not installed."+"\r\n"+@"Please install old MIKE Urban first.",
                          "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            catch (Win32Exception )
            {
                MessageBox.Show(@"Import mdb is not supported if old MIKE Urban is not installed." + "\r\n" + @"Please install old MIKE Urban first.",
                                 "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            
            if (process == null)
                return null;

            // After one second the method polls every 500 ms until the helper responds or exits,
            // blocking its caller meanwhile. An exited process is still returned, and the import
            // code checks HasExited itself.
            System.Threading.Thread.Sleep(1000);
            while (!process.HasExited && !process.Responding)
                System.Threading.Thread.Sleep(500);
            return process;
        }

        /// <summary>
        /// Receives the importer's status events, subscribed in AddServices, and direct calls from
        /// OnImport_ItemClick. Progress above its maximum marks the end of an import and kills the
        /// helper processes. Every status is then republished on the global StatusUpdate topic.
        /// </summary>
        public void UpdateImportStatus(object sender, StatusInfoEventArgs e)
        {
            if (e.Progress > e.ProgressMax)
                ShutdownImportProcess();

             WorkItem.EventTopics["StatusUpdate"].Fire(this, e, null, PublicationScope.Global);
        }

        [CommandHandler("OpenCommand")]
        public void fileOpen_ItemClick(object sender, EventArgs e)
        {
            // The file dialog comes first. The current project is closed only after a file has
            // been chosen, and if that close is vetoed or fails, nothing is opened.
            OpenFileDialog openFileDialog1 = new OpenFileDialog()
            {
                InitialDirectory = "C://",
                Filter = "Welrilio file(*.amp)|*.amp",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                bool isClosed = _CloseProject();
                if (isClosed)
                {
                    OpenProjectFile(openFileDialog1.FileName);
                }
            }
        }

        /// <summary>
        /// Tests writability by resetting the file's attributes to Normal, which also clears any
        /// read-only flag on the file. Any exception is shown and becomes false.
        /// </summary>
        bool TestProjectFileWritePermission(string file)
        {
            try
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            catch (Exception exp)
            {
                MessageBox.Show("Unable to enable write access: " + exp.Message);
                return false;
            }
            return true;
        }

       private void OpenProjectFile(string file)
        {
            // A missing file, such as a recent file deleted since it was listed, is reported here;
            // for a recent-file click the previous project is already closed.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                MessageBox.Show(string.Format(Properties.Resources.FileNotFound, file), "MIKE URBAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                if (!TestProjectFileWritePermission(file))
                {
                    MessageBox.Show("Unable to open project file: " + file);
                    return;
                }
                // The order matters: the global data is read first to build an empty root node,
                // and only then is the full file read into it.
                ProjectRootData root = _projFile.ReadRootGlobalData(file);
                //create node for project, allow empty node!!
                _projFile.CreateProjectRootNode(null, root, true);
                _projFile.ReadFile(file);
                WelrilioRootNode projRoot = _projFile.RootNode;
                if (projRoot != null && projRoot.BackNodeProjectData is ProjectRootData)
                {
                    ProjectModuleSelectionData data = ((ProjectRootData) projRoot.BackNodeProjectData).ModuleData;
                    MUModelOption mode = default(MUModelOption);
                    // Collection system wins when both flags are set; with neither set, mode keeps
                    // the default value of MUModelOption.
                    if (data.CollectionSystem)
                        mode = MUModelOption.MIKEURBAN;
                    else if (data.WaterDistribute)
                        mode = MUModelOption.MIKEURBANWATERDISTRIBUTION;
                    bool connectSuccess = _TryConnectDB(data.DBType, data.ServerName, data.DBName, data.Port,
                        data.UserName, data.Password, data.DBFilePath,mode);

                    // On a failed connection the root node is removed, as on the exception paths,
                    // and IsOpened is not set.
                    if (!connectSuccess)
                    {
                        _projFile.RemoveProjectRootNode();
                        MessageBox.Show(Properties.Resources.OpenProjectFileError, "Error", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        return;
                    }
                    //update user setting for recent selection
                    _UpdateUserSetting(data.ServerName, data.DBName, data.Port.ToString(CultureInfo.InvariantCulture), data.UserName);
                    
                     // Subscribers learn of the project in three steps: PreProjcetUpdated with
                     // true for an opened file, DataBaseChanged with reason Open, then
                     // ProjectOpened. An exception from any subscriber arrives as
                     // EventTopicException, and the handler below then removes the root node.
                     WorkItem.EventTopics["topic://Shell/PreProjcetUpdated"].Fire(this, new OpenOrNewProjectEventArgs(projRoot, true), WorkItem, PublicationScope.Global);
                     WorkItem.EventTopics["DataBaseChanged"].Fire(this, new DbChangeEventArgs(((ProjectRootData)projRoot.BackNodeProjectData).ModuleData.DBType, InvokeReason.Open), WorkItem, PublicationScope.Global);
                     WorkItem.EventTopics["topic://Shell/ProjectOpened"].Fire(this, new EventArgs<IRootBackNode>(projRoot), WorkItem, PublicationScope.Global);
                    _UpdateCmdMenuItems(CommandStatus.Enabled);
                    // Only a project with a file path refreshes the caption and moves to the
                    // newest end of the recent-file list.
                    if (!string.IsNullOrEmpty(_projFile.ProjectFilePath))
                    {
                        _projectStatusManager.UpdateShellCaptionText();
                        UpdateRecentFileList(_projFile.ProjectFilePath);
                    }
                }
                // IsOpened is set whenever reading ends without an early return or an exception,
                // including when the root data is not ProjectRootData and no connection was
                // attempted.
                _projFile.IsOpened = true;
            }
            catch (EventTopicException evtex)
            {
                _projFile.RemoveProjectRootNode();
                // Only the first subscriber exception is shown, with its stack trace; an
                // EventTopicException with an empty list removes the root node without any
                // message.
                if (evtex.Exceptions.Count > 0)
                {
                    MessageBox.Show("Open project file failed: " + evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace, "MIKE URBAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception exp)
            {
                _projFile.RemoveProjectRootNode();
                MessageBox.Show("Open project file failed: " + exp.Message, "MIKE URBAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 更新用户设置
        /// </summary>
        /// <param name="serverName">服务器名</param>
        /// <param name="dbName">数据库名</param>
        /// <param name="port">端口</param>
        /// <param name="userName">用户名</param>
        private void _UpdateUserSetting(string serverName, string dbName, string port, string userName)
        {
            // Replaces the whole collection with four key=value lines such as "DBPort=5432"; the
            // password is not stored. FindPropertyByKey reads these lines back when a new project
            // is set up.
            if (Settings.Default.RecentDBConfig == null)
            {
                Settings.Default.RecentDBConfig = new StringCollection();
            }

            Settings.Default.RecentDBConfig.Clear();
            Settings.Default.RecentDBConfig.Add(string.Format("{0}={1}", "DBServerName", serverName));
            Settings.Default.RecentDBConfig.Add(string.Format("{0}={1}", "DBName", dbName));
            Settings.Default.RecentDBConfig.Add(string.Format("{0}={1}", "DBPort", port));
            Settings.Default.RecentDBConfig.Add(string.Format("{0}={1}", "DBUser", userName));

            Settings.Default.Save();
        }

        /// <summary>
        /// Removes non-existing files from the Recent File List.
        /// </summary>
        private void RemoveNonExistingFilesFromRecentFileList()
        {
            if (_recentFileItems == null)
                return;

            bool needSave = false;
            // The index steps back after each removal, so the item that moves into the freed slot
            // is checked too. With [missing, present], removing index 0 leaves i at -1, and the
            // loop then checks the present file at index 0. The list is saved only if something
            // was removed.
            for (int i = 0; i < _recentFileItems.Count; i++)
            {
                if (!File.Exists(_recentFileItems[i].Hint))
                {
                    _recentFileItems[i].Links.Clear();
                    _recentFileItems[i].Dispose();
                    _recentFileItems.RemoveAt(i--);
                    needSave = true;
                }
            }

            if (needSave)
                SaveRecentFileList();
        }

        /// <summary>
        /// 将文件信息添加到菜单项和设置文件中
        /// </summary>
        /// <param name="filePath">file path</param>
        public void UpdateRecentFileList(string filePath)
        {
            if (_recentFileItems == null)
                return;

            // Any existing entries for the same path, compared ignoring case, are removed first,
            // so the path moves to the newest end instead of appearing twice.
            for (int i = 0; i < _recentFileItems.Count; i++)
            {
                if (string.Equals(_recentFileItems[i].Hint, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    _recentFileItems[i].Links.Clear();
                    _recentFileItems[i].Dispose();
                    _recentFileItems.RemoveAt(i--);
                }
            }

            // When the list is full, the oldest entry at index 0 is dropped. With a maximum of 4
            // and [a, c, d, b], opening e removes a and appends e, giving [c, d, b, e].
            if (_recentFileItems.Count == Settings.Default.MaxRecentFiles)
            {
                _recentFileItems[0].Links.Clear();
                _recentFileItems[0].Dispose();
                _recentFileItems.RemoveAt(0);
            }

            AddOneRecentFileItem(filePath);

            // The removals above can take away the item whose link carried the separator, so the
            // separator is set again on whichever item is now first.
            _recentFileItems[0].Links[0].BeginGroup = true;
            SaveRecentFileList();
        }

        private void SaveRecentFileList()
        {
            if (_recentFileItems == null)
                return;

            // Writes the format that AddRibbonItems reads: the count, then each Hint path after a
            // ';', oldest first. Two items give "2;C:\p\a.amp;C:\p\b.amp".
            var builder = new StringBuilder();
            builder.Append(_recentFileItems.Count.ToString());
            foreach (var item in _recentFileItems)
            {
                builder.Append(";" + item.Hint);
            }

            Settings.Default.RecentFileList = builder.ToString();
            Settings.Default.Save();
        }

        /// <summary>
        /// 创建一个新的菜单项
        /// </summary>
        /// <param name="filePath">file path</param>
        private void AddOneRecentFileItem(string filePath)
        {
            // Without the MRFDropDown site the path is ignored: it is neither shown nor kept in
            // _recentFileItems.
            if (!WorkItem.UIExtensionSites.Contains("MRFDropDown"))
                return;

            UIExtensionSite uiExSite = WorkItem.UIExtensionSites["MRFDropDown"];

            var fileName = Path.GetFileName(filePath);

            var superTip = new SuperToolTip();
            var setupArgs = new SuperToolTipSetupArgs();
            setupArgs.Contents.Text = filePath;
            superTip.Setup(setupArgs);

            BarButtonItem item;
            // The caption shows only the file name. Hint keeps the full path, which the click
            // handler opens and the list methods match on, and the super tip shows that path on
            // hover.
            item = new BarButtonItem { Caption = fileName, Hint = filePath, SuperTip = superTip };
            uiExSite.Add(item);
            _recentFileItems.Add(item);

            // The first item in the list starts a separator group in the drop-down.
            if (_recentFileItems.Count == 1)
            {
                item.Links[item.Links.Count - 1].BeginGroup = true;
            }

            item.ItemClick += fileItem_ItemClick;
        }

        /// <summary>
        /// 最近文件被点击事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void fileItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The current project is closed before the recent file is opened; if the close is
            // vetoed, nothing opens.
            bool isClosed = _CloseProject();
            if (isClosed)
            {
                if (e.Item is BarButtonItem)
                {
                    OpenProjectFile((e.Item as BarButtonItem).Hint);
                }
            }
        }

        /// <summary>
        /// 打开数据库
        /// 根据项目中选择的MU CS/WD/WDDMA决定市政模型以打开数据库
        /// 根据项目中数据库类型决定DataSoure类型：SpatialLite/PostGIS
        /// </summary>
        /// <param name="dbType">数据库类型（SQLite/POSTGIS）</param>
        /// <param name="serverName">数据库服务器名称/IP地址（SQLite不需要）</param>
        /// <param name="dbName">数据库名称（SQLite不需要）</param>
        /// <param name="port">数据库端口（SQLite不需要）</param>
        /// <param name="userName">数据库用户名（SQLite不需要）</param>
        /// <param name="password">数据库密码（SQLite不需要）</param>
        /// <param name="filePath">SQLite数据库DB文件路径</param>
        /// <param name="mode">model mode between CS,WD and Open</param>
        /// <returns>是否成功打开数据库</returns>
        private bool _TryConnectDB(DBTypes dbType, string serverName, string dbName, int port, string userName, string password, string filePath, MUModelOption mode)
        {
            bool connectSuccess = false;

            IDataSource dataSource = null;

            try
            {
                // The wait form is closed on both paths, before any error is shown.
                SplashScreenManager.ShowDefaultWaitForm(_shellForm, true, true, null, "Opening database...");
                // For PostGIS the connection fields are set and the table container is pointed at
                // the source before OpenDatabase. Afterwards the active model is set and the undo
                // buffer read and cleared, whatever OpenDatabase returned. An unregistered service
                // leaves connectSuccess false.
                switch (dbType)
                {
                    case DBTypes.Postgres:
                        IDataSourcePostGIS postGIS =  WorkItem.Services.Get<IDataSourcePostGIS>();
                        dataSource = postGIS;
                        if (postGIS != null)
                        {
                            postGIS.DbServer = serverName;
                            postGIS.DbName = dbName;
                            postGIS.DbPort = port;
                            postGIS.DbUsername = userName;
                            postGIS.DbPasswd = password;

                            IDataTableContainer tableContainer = WorkItem.Services.Get<IDataTableContainer>(true);
                            tableContainer.DataSource = postGIS;
                            connectSuccess = postGIS.OpenDatabase();

                            tableContainer.SetActiveModel(mode,false);

                            //读取撤销的栈
                            tableContainer.UndoRedoManager.ReadUndoBuffer();
                            //清除撤销、重做的栈
                            tableContainer.UndoRedoManager.ClearUndoRedoBuffer();
                        }
                        break;
                    // SpatiaLite follows the same steps using only the database file path; server,
                    // name, port, user and password are ignored. A database type outside these two
                    // cases connects nothing and returns false.
                    case DBTypes.Spatialite:
                        IDataSourceSpatiaLite spatialLite= WorkItem.Services.Get<IDataSourceSpatiaLite>();
                        dataSource = spatialLite;
                        if (spatialLite != null)
                        {
                            spatialLite.DbFileName = filePath;

                            IDataTableContainer tableContainer = WorkItem.Services.Get<IDataTableContainer>(true);
                            tableContainer.DataSource = spatialLite;
                            connectSuccess = spatialLite.OpenDatabase();
                            tableContainer.SetActiveModel(mode, false);

                            //读取撤销的栈
                            tableContainer.UndoRedoManager.ReadUndoBuffer();
                            //清除撤销、重做的栈
                            tableContainer.UndoRedoManager.ClearUndoRedoBuffer();
                        }
                        break;
                }
                SplashScreenManager.CloseForm();
            }
            catch (Exception exp)
            {
                // An exception during connection is shown after the wait form closes;
                // connectSuccess keeps whatever value it had reached.
                SplashScreenManager.CloseForm();
                MessageBox.Show(exp.Message);
            }

            // A read-only database counts as a failed connection, and is closed again, unless the
            // user agrees and write access can be enabled.
            if (connectSuccess && dataSource != null && !dataSource.HasWriteAccess)
            {
                var ret = MessageBox.Show("Database is not writeable. Enable write access?",
                                "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                if (ret == DialogResult.Yes)
                {
                    if (!dataSource.EnableWriteAccess())
                    {
                        MessageBox.Show("Enabling write access not possible. Cannot open database",
                                       "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        dataSource.CloseDatabase();
                        return false;
                    }
                }
                else
                {
                    dataSource.CloseDatabase();
                    return false;
                }
            }

            return connectSuccess;
        }

        /// <summary>
        /// 关闭数据库
        /// 根据项目中选择的MU CS/WD/WDDMA决定市政模型以关闭数据库
        /// 根据项目中数据库类型决定DataSoure类型：SpatialLite/PostGIS
        /// </summary>
        private void _TryCloseDB()
        {
            IDataSource dataSource = null;
            var rootNode = _projFile.RootNode;
            // DataBaseChanging is fired before the close, while the connection is still open.
            // Subscriber errors are shown but do not stop the close.
            try
             {
                 WorkItem.EventTopics["DataBaseChanging"].Fire(this, null, null, PublicationScope.Global);
             }
            catch (EventTopicException evtex)
            {
                MessageBox.Show(evtex.Exceptions.Count > 0
                                    ? evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace
                                    : evtex.Message + evtex.StackTrace);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message + exp.StackTrace);
            }
            if (rootNode != null)
            {
                switch (((ProjectRootData)rootNode.BackNodeProjectData).ModuleData.DBType)
                {
                    case DBTypes.Postgres:
                        dataSource = WorkItem.Services.Get<IDataSourcePostGIS>();
                        break;
                    case DBTypes.Spatialite:
                        dataSource = WorkItem.Services.Get<IDataSourceSpatiaLite>();
                        break;
                }
            }
            // The data source is chosen by the project's database type and closed only when its
            // DbConnection is not null; without a root node nothing is closed.
            if (dataSource != null && dataSource.DbConnection != null)
                {
                    try
                    {
                        dataSource.CloseDatabase();
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show(exp.Message);
                    }
                }
        }

        /// <summary>
        /// 存储项目
        /// </summary>
        /// <param name="isSaveAs">是否另存为</param>
        private void _SaveProjectFile(bool isSaveAs)
        {
            string reason;
            var dataService= WorkItem.Services.Get<IDataTableContainer>(true);
            // A registered table container can veto the save with a reason, which is shown. This
            // check sits outside the try, so its exceptions reach the caller.
            if (dataService != null && !dataService.CanSaveProject(out reason))
            {
                MessageBox.Show(reason);
                return;
            }

            try
            {
                if (isSaveAs)
                {
                    var saveFileDialog = new SaveFileDialog
                                             {
                                                 InitialDirectory = "C://",
                                                 Filter = "Welrilio file(*.amp)|*.amp",
                                                 FilterIndex = 1,
                                                RestoreDirectory = true
                                             };
                    // Cancelling Save As writes nothing and fires nothing.
                    if (saveFileDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        // Save As writes to the chosen path and moves that path to the newest end
                        // of the recent list; a plain save rewrites the current path.
                        _projFile.SaveFile(saveFileDialog.FileName);
                        UpdateRecentFileList(saveFileDialog.FileName);
                    }
                    else
                        return;
                }
                else
                {
                    _projFile.SaveFile(_projFile.ProjectFilePath); 
                }
                // ProjectFileSaved is fired after either kind of save has written the file.
                WorkItem.EventTopics["topic://Shell/ProjectFileSaved"].Fire(this, new EventArgs(), WorkItem, PublicationScope.Global);
            }
            catch (EventTopicException evtex)
            {
                MessageBox.Show(evtex.Exceptions.Count > 0
                                    ? evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace
                                    : evtex.Message+evtex.StackTrace);
            }
            catch (Exception exp)
            {                                 
                MessageBox.Show(exp.Message+exp.StackTrace);
            }
        }

        #region File Menu -> Save As...
        /// <summary>
        /// 存储项目为新文档
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("SaveAsCommand")]
        public void fileSaveAs_ItemClick(object sender, EventArgs e)
        {
            // _SaveProjectFile catches its own save and event errors. These handlers catch what
            // escapes it, such as a missing table container service or a failure inside
            // CanSaveProject.
            try
            {
                _SaveProjectFile(true);
            }
            catch (EventTopicException evtex)
            {
                MessageBox.Show(evtex.Exceptions.Count > 0
                                ? evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace
                                : evtex.Message+evtex.StackTrace);
            }
            catch (Exception exp)
            {                 
               MessageBox.Show( exp.Message+exp.StackTrace);}
        }
        #endregion File Menu -> Save As...

        #region File Menu -> Save
        /// <summary>
        /// 存储项目
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("SaveCommand")]
        public void fileSave_ItemClick(object sender, EventArgs e)
        {
            // A project that has never been saved has no path, so Save then acts as Save As.
            _SaveProjectFile(string.IsNullOrEmpty(_projFile.ProjectFilePath));
        }

        /// <summary>
        /// 关联事件DataBaseChanged之后进行的处理操作（Caption更新）
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [EventSubscription("DataBaseChanged", ThreadOption = ThreadOption.UserInterface)]
        public void OnDataBaseChanged(object sender, DbChangeEventArgs e)
        {
            // Only reason Create refreshes the caption here; the Open and Import reasons fired in
            // this class leave it alone.
            if (e.Reason == InvokeReason.Create) {
                _projectStatusManager.UpdateShellCaptionText();
            }
        }
        #endregion File Menu -> Save

        /// <summary>
        /// 关闭项目
        /// </summary>
        private bool _CloseProject(bool isNewSetup = false)
        {
            // Returns true when there is nothing to close or the close goes through; returns false
            // when a CanProjectClose subscriber sets Cancel or a subscriber throws.
            bool isClosed = true;
            
            if (_projFile.RootNode != null)
            {
                try
                {
                    // isNewSetup travels in the event args, so OnCanProjectClose can ask a
                    // different question when a new project replaces a saved one.
                    ProjectCloseCancelEventArgs evnArg = new ProjectCloseCancelEventArgs() { IsNewSetup = isNewSetup };
                     WorkItem.EventTopics["topic://Shell/CanProjectClose"].Fire(this, evnArg, WorkItem,
                                                   PublicationScope.Global);

                    if (!evnArg.Cancel)
                    {
                        // When no subscriber cancels, these steps run in order: ProjectClosing is
                        // fired, the database closed, the root node removed, the modified flag
                        // cleared, the caption refreshed and the project commands disabled.
                        WorkItem.EventTopics["topic://Shell/ProjectClosing"].Fire(this, new EventArgs(), WorkItem,
                                                      PublicationScope.Global);
                        _TryCloseDB();
                        _projFile.RemoveProjectRootNode();
                        _projectStatusManager.SetModified(false);
                        _projectStatusManager.UpdateShellCaptionText();
                        _UpdateCmdMenuItems(CommandStatus.Disabled);
                    }
                    else
                    {
                        isClosed = false;
                    }
                }
                catch (EventTopicException evtex)
                {
                    isClosed = false;
                    MessageBox.Show(evtex.Exceptions.Count > 0
                                        ? evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace
                                        : evtex.Message + evtex.StackTrace);
                }
                catch (Exception exp)
                {
                    isClosed = false;
                    MessageBox.Show(exp.Message + exp.StackTrace);
                }
            }

            // For a New command IsOpened is left alone here; fileNew_ItemClick sets it once the
            // new project is connected.
            if (!isNewSetup)
            {
                _projFile.IsOpened = false;
            }

            return isClosed;
        }

        /// <summary>
        /// Used only around an import: switches the New and Open commands and the recent-files
        /// sub-menu off and back on together.
        /// </summary>
        private void _UpdateNewOpenRecentFileMenu(CommandStatus status)
        {
            WorkItem.Commands["NewCommand"].Status = status;
            WorkItem.Commands["OpenCommand"].Status = status;
            _mrfMenu.Enabled = (status == CommandStatus.Enabled);
        }

        /// <summary>
        ///  更改 Close/Save/SaveAs 按钮及Project Setup状态
        ///   以及Simulate/Layout/Result/Analysis等菜单状态
        /// </summary>
        /// <param name="status">状态值</param>
        private void _UpdateCmdMenuItems(CommandStatus status)
        {
            // Applies one status to Import, to the simulation commands of SimulationWorkItem when
            // that work item exists, and to Close, Save and Save As. It then publishes the status
            // on UpdateMenuTools for the menus of other modules.
            WorkItem.Commands["ImportCommand"].Status = status;

            WorkItem wi;
            wi = WorkItem.RootWorkItem.WorkItems["SimulationWorkItem"];
            if (wi != null)
            {
                wi.Commands["RunMIKE1DHD"].Status = status;
                wi.Commands["RunMIKE1DInProcess"].Status = status;
                wi.Commands["RunMIKE1DRR"].Status = status;
                wi.Commands["RunMIKE1DHDRR"].Status = status;
                wi.Commands["Run2DFlooding"].Status = status;
            }

            WorkItem.Commands["CloseCommand"].Status = status;
            WorkItem.Commands["SaveCommand"].Status = status;
            WorkItem.Commands["SaveAsCommand"].Status = status;

             WorkItem.EventTopics["UpdateMenuTools"].Fire(this, new EventArgs<CommandStatus>(status), null, PublicationScope.Global);
        }

        /// <summary>
        /// 从用户上一次设置的结果中找到设置项目的值
        /// </summary>
        /// <param name="props">用户设置Collection</param>
        /// <param name="keyString">用户设置Key</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        private string FindPropertyByKey(StringCollection props, string keyString, string defaultValue)
        {
            // Looks up keyString in key=value lines, ignoring case and surrounding spaces, and
            // returns the trimmed value of the first match. For ["DBServerName=db1", "DBPort =
            // 5433"] and key "dbport" it returns "5433". A null or empty collection, or no match,
            // returns defaultValue.
            string property = defaultValue;

            if (props != null && props.Count > 0)
            {
                foreach (string items in props)
                {
                    if (!string.IsNullOrEmpty(items))
                    {
                        string[] kv = items.Split('=');
                        if (kv.Length > 1 && kv[0].Trim().ToLower() == keyString.ToLower())
                        {
                            property = kv[1].Trim();
                            break;
                        }
                    }
                }
            }

            return property;
        }
        /// <summary>
        /// New setup期间Model选择新的数据库连接选项
        /// </summary>
        private void _UpdateProjectDBSettingWithDefaultValue(WelrilioRootNode rootNode)
        {
            if (rootNode != null)
            {
                ProjectModuleSelectionData dbSettings = ((ProjectRootData)rootNode.BackNodeProjectData).ModuleData;
                var cust = Settings.Default.RecentDBConfig;

                // The values come from the last successful connection, saved by
                // _UpdateUserSetting. A missing or unparsable port falls back to 5432, so
                // "DBPort=abc" gives 5432.
                string port = FindPropertyByKey(cust, "DBPort","5432");

                int portNum, transPortNum = 5432;
                if (int.TryParse(port, out portNum))
                    transPortNum = portNum;
                if (dbSettings != null)
                {
                    dbSettings.DBName = FindPropertyByKey(cust, "DBName", "mdbImportBig");
                    dbSettings.ServerName = FindPropertyByKey(cust, "DBServerName","localhost");
                    dbSettings.Port = transPortNum;
                    dbSettings.UserName = FindPropertyByKey(cust, "DBUser", "postgres");
                    // Besides the remembered connection, every new project starts with a new
                    // database to be created and the collection system selected.
                    dbSettings.CreateNewDB = true;
                    dbSettings.CollectionSystem = true;
                }
            }
        }
       
        #region File Menu -> New...
        /// <summary>
        /// 新建项目
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("NewCommand")]
        public void fileNew_ItemClick(object sender, EventArgs e)
        {
            try
            {
                // The current project is closed with isNewSetup true; if that close is vetoed,
                // nothing else happens.
                bool isClosed = _CloseProject(true);
                if (isClosed)
                {
                    IProjectFileOperations _operations = WorkItem.Services.Get<IProjectFileOperations>(true);
                    _operations.Reset();
                    WelrilioRootNode guiGeneratedDoc = new WelrilioRootNode(null);
                    //create project global and module data, General has provided the defined value for different modes!
                    //regardless of Root Node, then Projcet Node!
                    _UpdateProjectDBSettingWithDefaultValue(guiGeneratedDoc);
                    //通过当期文档的相关信息来安装相应的界面
                    NewProjectFormShowingEventArgs args = new NewProjectFormShowingEventArgs(guiGeneratedDoc);
                     // The setup form is not shown here. The NewSetupFormShowing topic is fired
                     // with the draft root node, and DialogResult and ProjectDatas are read back
                     // from args afterwards.
                     WorkItem.EventTopics["topic://Navigator/NewSetupFormShowing"].Fire(this, args, WorkItem,
                                                                  PublicationScope.Global);
                    // Any result other than OK leaves no project open, because the previous one is
                    // already closed.
                    if (args.DialogResult == DialogResult.OK)
                    {                       
                        _projFile.CreateProjectRootNode(guiGeneratedDoc, guiGeneratedDoc.BackNodeProjectData as ProjectRootData, false);
                        _projFile.SetNodeNewProjectData(args.ProjectDatas);
                        //保存项目树->Project->Project Setup页面的值，方便["Node" Type]->Properties页面取值
                        IProjectFileOperations fileOperations = WorkItem.Services.Get<IProjectFileOperations>();
                        // When the file-operations service is registered, the module data and
                        // global options are copied to it, so its root data matches the new root
                        // node.
                        if (fileOperations != null)
                        {
                            fileOperations.ProjectRootNodeData.ModuleData = ((ProjectRootData)guiGeneratedDoc.BackNodeProjectData).ModuleData;
                            fileOperations.ProjectRootNodeData.GlobalOptions = ((ProjectRootData)guiGeneratedDoc.BackNodeProjectData).GlobalOptions;
                        }
                        //连接数据库
                        ProjectModuleSelectionData data = ((ProjectRootData)guiGeneratedDoc.BackNodeProjectData).ModuleData;
                        MUModelOption mode = default(MUModelOption);
                        if (data.CollectionSystem)
                            mode = MUModelOption.MIKEURBAN;
                        else if (data.WaterDistribute)
                            mode = MUModelOption.MIKEURBANWATERDISTRIBUTION;
                        bool connectSuccess = _TryConnectDB(data.DBType, data.ServerName, data.DBName, data.Port, data.UserName, data.Password, data.DBFilePath,mode);                        
                        if (!connectSuccess)
                        {
                            _projFile.RemoveProjectRootNode();
                            MessageBox.Show(Properties.Resources.OpenProjectFileError, "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        //update user setting for recent selection, when configuration finished normally！
                        _UpdateUserSetting(data.ServerName, data.DBName, data.Port.ToString(CultureInfo.InvariantCulture), data.UserName);
                         WorkItem.EventTopics["topic://Shell/PreProjcetUpdated"].Fire(this, new OpenOrNewProjectEventArgs(guiGeneratedDoc, false), WorkItem, PublicationScope.Global);
                         WorkItem.EventTopics["DataBaseChanged"].Fire(this, new DbChangeEventArgs(((ProjectRootData)guiGeneratedDoc.BackNodeProjectData).ModuleData.DBType, InvokeReason.Open), WorkItem, PublicationScope.Global); 
                         WorkItem.EventTopics["topic://Shell/ProjectOpened"].Fire(this, new EventArgs<IRootBackNode>(guiGeneratedDoc), WorkItem, PublicationScope.Global);
                        // A new project counts as modified from the start, so closing it prompts
                        // to save.
                        _projFile.IsOpened = true;
                        _projectStatusManager.SetModified(true);
                        _UpdateCmdMenuItems(CommandStatus.Enabled);
                    }
                }
            }
            catch (EventTopicException evtex)
            {
                MessageBox.Show(evtex.Exceptions.Count > 0
                                    ? evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace
                                    : evtex.Message + evtex.StackTrace);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message + exp.StackTrace);
            }
        }
        #endregion File Menu -> New...

        #region File Menu -> Close
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [CommandHandler("CloseCommand")]
        public void fileClose_ItemClick(object sender, EventArgs e)
        {
            // The result is ignored; a vetoed close leaves the project in place.
            _CloseProject();
        }
        #endregion File Menu -> Close

        /// <summary>
        /// 关闭主窗体之前的处理操作
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [EventSubscription("topic://Shell/ShellFormClose", ThreadOption = ThreadOption.UserInterface)]
        public void OnShellFormClosing(object sender, CancelEventArgs e)
        {
            // A vetoed or failed project close also cancels closing the shell window.
            e.Cancel = !_CloseProject();
        }

        /// <summary>
        /// 打开数据库连接结果之后的处理操作
        /// </summary>
        /// <param name="sender"> sender</param>
        /// <param name="e">event args</param>
        [EventSubscription("MapInitialized", ThreadOption = ThreadOption.UserInterface)]
        public void OnMapInitialized(object sender, EventArgs<InvokeReason> e)
        {
            // Only a map set up for an opened project that has a file path fires the layout topic,
            // with true as its argument; other reasons are ignored.
            if (e.Data == InvokeReason.Open)
            {
                try
                {
                    if (!string.IsNullOrEmpty(_projFile.ProjectFilePath))
                    {
                         WorkItem.EventTopics["topic://Shell/ProjectItemsLayoutRestoreOrSave"].Fire(this, new EventArgs<bool>(true), WorkItem,
                                                                       PublicationScope.Global);  
                    }
                }
                catch (EventTopicException evtex)
                {
                    MessageBox.Show(evtex.Exceptions.Count > 0
                                        ? evtex.Exceptions[0].Message + evtex.Exceptions[0].StackTrace
                                        : evtex.Message + evtex.StackTrace);
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message + exp.StackTrace);
                }
            }
        }

        /// <summary>
        /// 关闭项目前询问是否保存或取消
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        [EventSubscription("topic://Shell/CanProjectClose", ThreadOption = ThreadOption.UserInterface)]
        public void OnCanProjectClose(object sender, ProjectCloseCancelEventArgs e)
        {
            // Two cases prompt. Replacing an unmodified project that has a path with a new one
            // asks Yes/No, and No cancels. A modified project asks Yes/No/Cancel for any close. An
            // unmodified project closed for any other reason, or a close already cancelled by an
            // earlier subscriber, passes without a prompt.
            if (!e.Cancel && !_projectStatusManager.ProjectModified && e.IsNewSetup) 
            {
                if (_projFile != null && !string.IsNullOrEmpty(_projFile.ProjectFilePath))
                {
                    var dr = MessageBox.Show(string.Format(Properties.Resources.CloseProject_New_Tip,_projFile.ProjectFilePath), Properties.Resources.MUCaption, MessageBoxButtons.YesNo);
                    switch (dr)
                    {
                        case DialogResult.No:
                            e.Cancel = true;
                            return;
                    }
                }
            }
            else if (!e.Cancel && _projectStatusManager.ProjectModified)
            {
                var dr = MessageBox.Show(string.Format(Properties.Resources.CloseProject_Modified_Tip,_projFile.ProjectFilePath), Properties.Resources.MUCaption, MessageBoxButtons.YesNoCancel);
                switch (dr)
                {
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        return;
                    case DialogResult.Yes:
                        // Save uses Save As when the project has no path; a failed or cancelled
                        // save leaves the project modified and cancels the close.
                        _SaveProjectFile(string.IsNullOrEmpty(_projFile.ProjectFilePath));
                        if (_projectStatusManager.ProjectModified)
                        {
                            e.Cancel = true;
                            return;
                        }
                        break;
                }
                // ProjectFileSaved is fired after both Yes and No, so subscribers see it even when
                // the user chose not to save.
                WorkItem.EventTopics["topic://Shell/ProjectFileSaved"].Fire(this, new EventArgs(), WorkItem, PublicationScope.Global);
            }
        }

        #endregion IModule Members

    }
}
