/*
 * Event broker subscribers used by the shell tests. Recorder appends one string to Events for each
 * topic it receives, and ModuleRootRecorder also stands in for another module's root node, so that
 * reading a project file hooks it to the project root. Tests add an instance to a work item, drive
 * the shell, remove it, and compare Events with the expected order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.SysCommonModule.RootNode;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace Tests
{
    /// <summary>Records the events that other modules of the host would receive.</summary>
    public class Recorder
    {
        /// <summary>
        /// Topics are listed in the order they arrive, e.g. "Layout restore", "DataBaseChanged
        /// Open", "ProjectOpened".
        /// </summary>
        public List<string> Events { get; } = new List<string>();

        [EventSubscription("topic://Shell/ProjectItemsLayoutRestoreOrSave")]
        public void OnLayout(object sender, EventArgs<bool> e) { Events.Add("Layout " + (e.Data ? "restore" : "save")); }

        [EventSubscription("DataBaseChanged")]
        public void OnDataBaseChanged(object sender, DbChangeEventArgs e)
        {
            // The suffix is added only when the handler runs without a Windows Forms
            // synchronization context, so asserting the plain text also checks that the topic
            // arrived on the UI thread.
            Events.Add("DataBaseChanged " + e.Reason + (SynchronizationContext.Current is WindowsFormsSynchronizationContext ? "" : " off the UI thread"));
        }

        [EventSubscription("topic://Shell/ProjectOpened")]
        public void OnProjectOpened(object sender, EventArgs e) { Events.Add("ProjectOpened"); }
    }

    /// <summary>Another module's root node, which that module hooks to each project root.</summary>
    public class ModuleRootRecorder : Recorder, IModuleRootBackNode
    {
        /// <summary>
        /// The IModuleRootBackNode members the tests do not need report no sub nodes, and setting
        /// data does nothing.
        /// </summary>
        public IProjectData BackNodeProjectData { get; set; }
        public string NodeSectionName { get { return "Module"; } }
        public int GetSubNodeCount() { return 0; }
        public IBackNode GetSubNode(int index) { return null; }
        public void CheckVersionOfNodes() { }
        public void SetNodesData(Dictionary<string, IProjectData> data) { }

        [EventSubscription("HookModuleToProjectRoot")]
        public void OnHook(object sender, HookModuleEventArgs e)
        {
            ((WelrilioRootNode)e.RootNode).ModulesRootNodes[ProjectFileReaderEnum.DataReader] =
                new Dictionary<ModuleRootNodeModelType, object> { { ModuleRootNodeModelType.Dynamic, this } };
        }
    }
}
