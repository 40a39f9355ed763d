/*
 * Keeps a project's tree of back nodes in step with the project file held by the
 * IProjectFileOperations service of the work item. CreateProjectRootNode must run first: it sets
 * the root node, fires the hook event and registers the whole tree in the work item. Reading,
 * saving and model switching all walk _rootNode. ReadFile resets the service, adds a loader for
 * each reader kind the tree has, reads, and then hands each module's data down the tree by section
 * name. SaveFile and SwithModel work the other way: they gather section data from the nodes into
 * the readers before the service writes or switches model type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Exceptions;
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface;
using LANNOLOR.Welrilio.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.SysCommonModule.RootNode;
using LANNOLOR.Welrilio.Symbology.Interface.Interface;

namespace LANNOLOR.Welrilio.SysCommonModule.Project
{   
    public class ProjectFile
    {
        #region private fields

        public const string DBNameKey = "DBName";
        public const string DBUserKey = "DBUser";
        public const string DBServerNameKey = "DBServerName";
        public const string DBPortKey = "DBPort";
        /// <summary>
        /// Supplies the IProjectFileOperations service and the event topics, and holds this object
        /// and every registered back node in its Items.
        /// </summary>
        private  readonly WorkItem _workItem;
        private string _projectFilePath;
        /// <summary>
        /// Set by CreateProjectRootNode and cleared by RemoveProjectRootNode. ReadFile, SaveFile,
        /// SwithModel, UpdateDBInfo and SetNodeNewProjectData all dereference it, so they need a
        /// tree in place.
        /// </summary>
        private WelrilioRootNode _rootNode;

        #endregion

        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="workItem">
        ///     the work item the project file belongs to
        /// </param>
        public ProjectFile(WorkItem workItem)
        {
            _workItem = workItem;
            // The instance registers itself in its own work item's Items as soon as it is built.
            _workItem.Items.Add(this);
        }
        /// <summary>
        /// Set by ReadRootGlobalData, ReadFile and SaveFile, and reset to null by
        /// RemoveProjectRootNode.
        /// </summary>
        public string ProjectFilePath
        {
            get { return _projectFilePath; }
        }
        public WelrilioRootNode RootNode
        {
            get { return _rootNode; }
        }
        public bool IsModified { get; set; }
        public bool IsOpened { get; set; }

        #region private methods
        /// <summary>
        /// Asks the service for a module loader for each ProjectFileReaderEnum kind whose module
        /// root entry exists and is non-null. Kinds already present in ProjectModulesReaders are
        /// skipped.
        /// </summary>
        private void _InitProjectModuleLoader(IProjectFileOperations oper)
        {
            foreach (ProjectFileReaderEnum enume in Enum.GetValues(typeof(ProjectFileReaderEnum)))
            {
                if (_rootNode.ModulesRootNodes.ContainsKey(enume) && _rootNode.ModulesRootNodes[enume] != null && !oper.ProjectModulesReaders.ContainsKey(enume))
                {
                    oper.AddModuleLoader(enume);
                }
            }
        }
        /// <summary>
        /// Copies the service's root data onto the root node. Then, for each reader kind that has
        /// both a module root entry and a reader, it walks that entry's model types and pulls the
        /// reader's data for each one.
        /// </summary>
        private void _SetReadDataToBackNode(IProjectFileOperations oper)
        {
            _rootNode.BackNodeProjectData = oper.ProjectRootNodeData;
            foreach (ProjectFileReaderEnum enume in Enum.GetValues(typeof(ProjectFileReaderEnum)))
            {
                if (_rootNode.ModulesRootNodes.ContainsKey(enume) && _rootNode.ModulesRootNodes[enume] != null)
                {
                    if (oper.ProjectModulesReaders.ContainsKey(enume) && oper.ProjectModulesReaders[enume] != null)
                    {
                        var moduleRootNodes = _rootNode.ModulesRootNodes[enume];
                        foreach (var keyPair in moduleRootNodes)
                        {
                            var dataDics = oper.ProjectModulesReaders[enume].GetReadData(keyPair.Key);
                            var moduleNode = _rootNode.ModulesRootNodes[enume].ContainsKey(keyPair.Key) ? _rootNode.ModulesRootNodes[enume][keyPair.Key] : null;
                            if (moduleNode != null)
                            {
                                // A module root entry is either a plain section dictionary or an
                                // IBackNode tree. A dictionary has its contents replaced outright
                                // by the read data, so sections absent from the read data are
                                // dropped.
                                var projDatasDic = moduleNode as Dictionary<string, IProjectData>;
                                if (projDatasDic != null)
                                {
                                    projDatasDic.Clear();
                                    foreach (var keyPairs in dataDics)
                                    {
                                        projDatasDic.Add(keyPairs.Key, keyPairs.Value);
                                    }
                                }
                                else
                                {
                                    // A back node tree instead receives the data node by node,
                                    // matched by section name, through _SetDataToBackNode.
                                    var backNode = keyPair.Value as IBackNode;
                                    _SetDataToBackNode(backNode, oper.ProjectModulesReaders[enume].GetReadData(keyPair.Key));
                                    // Only data and model run modules get the version check and
                                    // the re-registration below.
                                    if (enume == ProjectFileReaderEnum.DataReader || enume == ProjectFileReaderEnum.ModelRunReader)
                                    {
                                        if (backNode is IModuleRootBackNode)
                                        {
                                            ((IModuleRootBackNode)backNode).CheckVersionOfNodes();
                                        }
                                        // The module root's whole tree is taken out of the work
                                        // item and added again, so nodes changed by the read are
                                        // registered afresh.
                                        _RecursiveRemoveBackNodeFromWorkItem(backNode);
                                        _RecursiveAddBackNodeToWorkItem(backNode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pushes section data down a tree. A module root first gets the whole dictionary through
        /// SetNodesData; then each node, in pre-order, takes the entry keyed by its
        /// NodeSectionName. A node with an empty name, or whose name is missing or maps to null,
        /// keeps its current data. Example: with data {"A": d1}, a node named "A" gets d1 and a
        /// sibling named "B" is left unchanged. A null node ends that branch.
        /// </summary>
        private void _SetDataToBackNode(IBackNode backNode, Dictionary<string, IProjectData> data)
        {
            if (backNode != null)
            {
                if (backNode is IModuleRootBackNode)
                {
                    ((IModuleRootBackNode)backNode).SetNodesData(data);
                }
                string nodeSectionName = backNode.NodeSectionName;
                if (!string.IsNullOrEmpty(nodeSectionName) && data.ContainsKey(nodeSectionName) && data[nodeSectionName] != null)
                    backNode.BackNodeProjectData = data[nodeSectionName];
                for (int i = 0; i < backNode.GetSubNodeCount(); i ++)
                {
                    IBackNode subBackNode = backNode.GetSubNode(i);
                    _SetDataToBackNode(subBackNode, data);
                }
            }
        }
        /// <summary>
        /// Gathers write data for each reader kind that has both a reader and a module root entry.
        /// With isActiveModel false, every model type entry of the module is written. With true,
        /// only the module's active root back node is written, filed under the model type taken
        /// from the root's ModuleData.
        /// </summary>
        private void _GetWrittenDataFromBackNode(IProjectFileOperations oper, WelrilioRootNode rootBackNode, bool isActiveModel = false)
        {
            ProjectRootData projRootData = rootBackNode.BackNodeProjectData as ProjectRootData;
            if (projRootData != null)
            {
                oper.ProjectRootNodeData.ModuleData = projRootData.ModuleData;
            }
            // CollectionSystem true selects ModuleRootNodeModelType.CollectionSystem and false
            // selects InfrastructureManagement; the result is used only on the active-model path.
            ModuleRootNodeModelType modelType = projRootData.ModuleData.CollectionSystem ? ModuleRootNodeModelType.CollectionSystem : ModuleRootNodeModelType.InfrastructureManagement;
            Dictionary<ModuleRootNodeModelType, object> rootNodeDics;
            foreach (ProjectFileReaderEnum enume in Enum.GetValues(typeof(ProjectFileReaderEnum)))
            {
                if (oper.ProjectModulesReaders.ContainsKey(enume) && _rootNode.ModulesRootNodes.ContainsKey(enume))
                {
                    // A fresh map is built per reader kind, so entries from one kind never reach
                    // another kind's reader.
                    rootNodeDics = new Dictionary<ModuleRootNodeModelType, object>();
                    if (isActiveModel)
                    {
                        rootNodeDics.Add(modelType, _rootNode.GetModuleActiveRootBackNode(enume));
                    }
                    else
                    {
                        var moduleRootNodes = _rootNode.ModulesRootNodes[enume];
                        foreach (var keyPair in moduleRootNodes)
                        {
                            rootNodeDics.Add(keyPair.Key, keyPair.Value);
                        }
                    }
                
                    foreach (var keyPairDic in rootNodeDics)
                    {
                        var backNode = keyPairDic.Value as IBackNode;
                        // Values that aren't back nodes are handed over as section dictionaries; a
                        // value that is neither reaches SetWriteData as null through the as cast.
                        if (backNode == null)
                        {
                            oper.ProjectModulesReaders[enume].SetWriteData((keyPairDic.Value as Dictionary<string, IProjectData>), keyPairDic.Key);
                        }
                        else
                        {
                            _ReaderGetWrittenDataFromBackNode(oper.ProjectModulesReaders[enume], backNode, keyPairDic.Key);    
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Flattens one back node tree into a new section dictionary and gives it to the reader
        /// under the model type; a null reader writes nothing.
        /// </summary>
        private void _ReaderGetWrittenDataFromBackNode(IProjectModuleReader reader, IBackNode backNode, ModuleRootNodeModelType modelType)
        {
            Dictionary<string, IProjectData> datas = new Dictionary<string, IProjectData>();
            if (reader != null)
            {
                _GetDataFromBackNode(backNode, datas);
                reader.SetWriteData(datas, modelType);
            }
        }
        /// <summary>
        /// Pre-order walk that adds each node's BackNodeProjectData under its NodeSectionName. The
        /// first node met with a given name wins and later duplicates are skipped, which also keeps
        /// Add from throwing. A node with an empty name adds nothing, but its sub nodes are still
        /// visited. A null BackNodeProjectData is stored as it is.
        /// </summary>
        private void _GetDataFromBackNode(IBackNode backNode, Dictionary<string, IProjectData> data)
        {
            if (backNode != null)
            {
                string nodeSectionName = backNode.NodeSectionName;
                if (!string.IsNullOrEmpty(nodeSectionName) && !data.ContainsKey(nodeSectionName))
                    data.Add(nodeSectionName, backNode.BackNodeProjectData);
                for (int i = 0; i < backNode.GetSubNodeCount(); i++)
                {
                    IBackNode subBackNode = backNode.GetSubNode(i);
                    _GetDataFromBackNode(subBackNode, data);
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Read PFS project global data.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public ProjectRootData ReadRootGlobalData(string filePath)
        {
            // A missing or empty path raises FileNotFoundException directly, outside the try, so
            // it is not turned into PfsLoadException.
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                throw new System.IO.FileNotFoundException();
            // The path is recorded before the read, so it stays set even when the read then fails.
            _projectFilePath = filePath;
            try
            {
                // Reads only the root global data: unlike ReadFile, there is no Reset, no loader
                // setup and nothing is passed to the nodes.
                IProjectFileOperations oper = _workItem.Services.Get<IProjectFileOperations>();
                oper.Read(filePath);
                return oper.ProjectRootNodeData;
            }
            catch (Exception)
            {
                // Any failure inside the try is reported as a PfsLoadException that carries no
                // inner exception.
                throw new PfsLoadException();
            }
        }
        public void ReadFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                throw new System.IO.FileNotFoundException();
            _projectFilePath = filePath;
            try
            {
                IProjectFileOperations oper = _workItem.Services.Get<IProjectFileOperations>();
                // Reset runs before the loaders are added and before Read, so the read starts from
                // a cleared service with loaders that match the module roots now in the tree.
                oper.Reset();
                _InitProjectModuleLoader(oper);    
                oper.Read(filePath);
                // Distribution runs only after the whole file is read. Any exception from these
                // steps, including a NullReferenceException when no root node exists, surfaces as
                // PfsLoadException.
                _SetReadDataToBackNode(oper);
            }
            catch (Exception)
            {
                throw new PfsLoadException();
            }
        }
        public void SaveFile(string filePath)
        {
            // A null or empty path makes the call do nothing; unlike the read methods, save errors
            // are not wrapped.
            if (!string.IsNullOrEmpty(filePath))
            {
                // Fired before _projectFilePath changes, so ProjectFilePath still holds the old
                // path while the new one travels in the event argument.
                _workItem.EventTopics["BeforeProjectFileSave"].Fire(this, new LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<string>(filePath), _workItem, PublicationScope.Global);
                _projectFilePath = filePath;
                IProjectFileOperations oper = _workItem.Services.Get<IProjectFileOperations>();
                _InitProjectModuleLoader(oper);
                // Fired before the node data is gathered, so anything its handlers change in the
                // tree goes into this save.
                _workItem.EventTopics["NotifyUpdateModuleProjectDataBeforeSave"].Fire(this, new HookModuleEventArgs(_rootNode, _rootNode.BackNodeProjectData as ProjectRootData, false), _workItem, PublicationScope.Global);
                _GetWrittenDataFromBackNode(oper, _rootNode);
                // Emptied just before the layout event, so no entries from an earlier save remain
                // in what Write stores.
                oper.LayoutManager.ItemsLayout.Clear();
                _workItem.EventTopics["topic://Shell/ProjectItemsLayoutRestoreOrSave"].Fire(this, new LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<bool>(false), _workItem, PublicationScope.Global);
                oper.Write(filePath);                                              //. Real file SaveAs operations.
            }
        }
        /// <summary>
        /// Gathers only the active model's nodes into the readers and only then asks the service to
        /// switch model type, so the current model's node data is handed over before the switch.
        /// </summary>
        public void SwithModel(bool isSwitch2WDModel)
        {
            IProjectFileOperations oper = _workItem.Services.Get<IProjectFileOperations>();
            _GetWrittenDataFromBackNode(oper, _rootNode, true);
            oper.SwithModelType(isSwitch2WDModel);
        }
        /// <summary>
        /// Copies the connection settings into the root's ModuleData. dbType is cast to DBTypes
        /// without a range check, userCount is stored as UserName, and a null ModuleData leaves
        /// everything unchanged.
        /// </summary>
        public void UpdateDBInfo(int dbType, string svrName, string dbName, string userCount, string password, int port, string dbFilePath)
        {
            ProjectModuleSelectionData projectData = ((_rootNode.BackNodeProjectData as ProjectRootData).ModuleData);
            if(projectData != null)
            {
                projectData.DBType = (DBTypes)dbType;
                projectData.ServerName = svrName;
                projectData.DBName = dbName;
                projectData.UserName = userCount;
                projectData.Password = password;
                projectData.Port = port;
                projectData.DBFilePath = dbFilePath;
            }
        }
        /// <summary>
        /// A null rootNode is replaced by a new WelrilioRootNode built with null; otherwise the
        /// given node becomes the root.
        /// </summary>
        public void CreateProjectRootNode(WelrilioRootNode rootNode, ProjectRootData rootData, bool isOpenProjectFile = false)
        {
            if (rootNode == null)
            {
                _rootNode = new WelrilioRootNode(null);
            }
            else
            {
                _rootNode = (WelrilioRootNode)rootNode;    
            }
            //Hook rootnode and modules.
            _workItem.EventTopics["HookModuleToProjectRoot"].Fire(this, new HookModuleEventArgs(_rootNode, rootData, isOpenProjectFile), null, PublicationScope.Global);
            // Registration runs after the hook event, so sub nodes attached by its handlers are
            // registered in the work item too.
            _RecursiveAddBackNodeToWorkItem(_rootNode);
        }
        /// <summary>
        /// Applies new data only to the modules' active root back nodes. Items that aren't
        /// IBackNode are skipped, and exceptions propagate unchanged.
        /// </summary>
        public void SetNodeNewProjectData(Dictionary<string, IProjectData> projDatas)
        {
            try
            {
                foreach (object item in _rootNode.GetModulesActiveRootBackNode())
                {
                    if (item is IBackNode)
                        _SetNewFormDataToBackNode((item as IBackNode), projDatas);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Works like _SetDataToBackNode but without the SetNodesData call, and a symbology node is
        /// matched by MapLayerName instead of NodeSectionName.
        /// </summary>
        private void _SetNewFormDataToBackNode(IBackNode backNode, Dictionary<string, IProjectData> data)
        {
            if (backNode != null)
            {
                string nodeSectionName = backNode.NodeSectionName;
                if (backNode is ISymbologyBackNode)
                {
                    nodeSectionName = (backNode as ISymbologyBackNode).MapLayerName;
                }
                if (!string.IsNullOrEmpty(nodeSectionName) && data.ContainsKey(nodeSectionName) && data[nodeSectionName] != null)
                    backNode.BackNodeProjectData = data[nodeSectionName];
                for (int i = 0; i < backNode.GetSubNodeCount(); i++)
                {
                    IBackNode subBackNode = backNode.GetSubNode(i);
                    _SetNewFormDataToBackNode(subBackNode, data);
                }
            }
        }
        /// <summary>
        /// Unregisters the whole tree and clears both path and root; with no root it does nothing.
        /// Afterwards CreateProjectRootNode is needed again before another read or save.
        /// </summary>
        public void RemoveProjectRootNode()
        {
            if (_rootNode != null)
            {
                _RecursiveRemoveBackNodeFromWorkItem(_rootNode);
                _projectFilePath = null;
                _rootNode = null;
            }
        }
        #endregion

        #region Private helper mehtods
        /// <summary>
        /// Pre-order registration of a node and all its non-null sub nodes; the node passed in must
        /// not be null.
        /// </summary>
        private void _RecursiveAddBackNodeToWorkItem(IBackNode backNode)
        {
            _workItem.Items.Add(backNode);
            for (int i = 0; i < backNode.GetSubNodeCount(); i++)
            {
                IBackNode subBackNode = backNode.GetSubNode(i);
                if (subBackNode != null)
                    _RecursiveAddBackNodeToWorkItem(subBackNode);
            }
        }
        /// <summary>
        /// Mirrors _RecursiveAddBackNodeToWorkItem, walking the sub nodes the tree holds at the
        /// time of the call.
        /// </summary>
        private void _RecursiveRemoveBackNodeFromWorkItem(IBackNode backNode)
        {
            _workItem.Items.Remove(backNode);
            for (int i = 0; i < backNode.GetSubNodeCount(); i++)
            {
                IBackNode subBackNode = backNode.GetSubNode(i);
                if (subBackNode != null)
                    _RecursiveRemoveBackNodeFromWorkItem(subBackNode);
            }
        }
        #endregion
    }
}
