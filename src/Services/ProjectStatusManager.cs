/*
 * Tracks whether the open project has unsaved changes and keeps the shell caption in sync by
 * publishing it on a global event topic. SetModified and the ProjectFileSaved subscription change
 * the flag and republish the caption. The caption combines the project file path, the root node's
 * database description, the active scenario when a data source exists, and a trailing asterisk
 * when modified. Building it looks up services through the injected WorkItem.
 */
namespace LANNOLOR.Welrilio.SysCommonModule.Services
{
    using System;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.SharedComponents.SharedProject.Services;
    using LANNOLOR.Welrilio.SysCommonModule.Interface.Services;
    using LANNOLOR.Welrilio.SysCommonModule.Project;
    using LANNOLOR.Welrilio.SysCommonModule.RootNode;
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.CompositeUI.EventBroker;
    using Microsoft.Practices.CompositeUI.Utility;

    public class ProjectStatusManager : IProjectStatusManager
    {
        private bool _projectModified;
        private WorkItem _workItem;
        private ProjectFile _projFile;

        [ServiceDependency]
        public WorkItem WorkItem
        {
            set { _workItem = value; }
        }

        public bool ProjectModified { get { return _projectModified; } }

        public ProjectFile ProjFile
        {
            get { return _projFile; }
            set { _projFile = value; }
        }

       [EventPublication("topic://Shell/UpdateShellCaption", PublicationScope.Global)]
        public event EventHandler<DataEventArgs<string>> UpdateShellCaption;

        /// <summary>
        /// Only code in this assembly can set this flag, through the internal setter.
        /// </summary>
        private bool _mdbImportOngoing;
        /// <summary>
        /// true during MDB import
        /// </summary>
        public bool MDBImportOngoing
        {
            get { return _mdbImportOngoing; }
            internal set { _mdbImportOngoing = value; }
        }

        /// <summary>
        /// Example: path "a.prj", scenario "Base", modified gives "&lt;caption&gt;, a.prj - Base
        /// [&lt;db info&gt;]*". The format places argument 3 before argument 2, so the scenario
        /// precedes the bracketed database text.
        /// </summary>
        private string _GetShellCaption()
        {
            const string caption = "MIKE URBAN";
            // With no project file or root node loaded, only the fixed caption is shown.
            if (_projFile == null || _projFile.RootNode == null) return caption;

            var rootNode = _projFile.RootNode;
            string projFileName = string.IsNullOrEmpty(_projFile.ProjectFilePath)
                                      ? "<No project file>"
                                      : _projFile.ProjectFilePath;
            string modifiedMark = _projectModified ? "*" : "";
            var dataTableContainer = _workItem.Services.Get<IDataTableContainer>();
            return dataTableContainer.DataSource != null 
                ? string.Format("{0}, {1} - {3} [{2}]{4}", caption, projFileName, rootNode.GetDbInfoString(), dataTableContainer.DataSource.ScenarioManager.ActiveScenario.Name, modifiedMark) 
                : string.Format("{0}, {1} [{2}]{3}", caption, projFileName, rootNode.GetDbInfoString(), modifiedMark);
        }

        public void UpdateShellCaptionText()
        {
            var e = new DataEventArgs<string>(_GetShellCaption());
            UpdateShellCaption(this, e);
        }

        /// <summary>
        /// Acts only when the value actually changes and the project is open, so repeated calls
        /// publish no further caption events.
        /// </summary>
        public void SetModified(bool bModified = true)
        {
            if (_projectModified != bModified && _projFile.IsOpened)
            {
                _projectModified = bModified;
                UpdateShellCaptionText();
            }
        }

        /// <summary>
        /// Runs on the UI thread after a save. It clears the flag and publishes the caption without
        /// checking the previous state.
        /// </summary>
        [EventSubscription("topic://Shell/ProjectFileSaved", ThreadOption.UserInterface)]
        public void RemoveProjectFileModifyMark(object sender, EventArgs e)
        {
            _projectModified = false;
            UpdateShellCaptionText();
        }

    }
}
