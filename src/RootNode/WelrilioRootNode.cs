/*
 * Keeps, per module, a set of root back nodes keyed by model type, and picks the active one from
 * the project's collection-system flag. Nodes are registered with AttachModuleRootNode.
 * GetModuleActiveRootBackNode reads the project data as ProjectRootData and prefers Integrated
 * (flag on) or Static (flag off), falling back to Dynamic. GetModulesActiveRootBackNode applies
 * that choice to every registered module. The same project data also supplies a short database
 * description for display.
 */
namespace LANNOLOR.Welrilio.SysCommonModule.RootNode
{
    using System.Collections.Generic;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.ProjectCommon;
    using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
    using LANNOLOR.Welrilio.SharedComponents.BackNode;

    public class WelrilioRootNode : BackNodeBase, IRootBackNode
    {
        /// <summary>
        /// The outer key is the module and the inner key is the model type. Values are stored as
        /// object, so callers must cast to the node type they expect.
        /// </summary>
        private readonly Dictionary<ProjectFileReaderEnum, Dictionary<ModuleRootNodeModelType, object>> _modulesRootNodes =
            new Dictionary<ProjectFileReaderEnum, Dictionary<ModuleRootNodeModelType, object>>();

        public WelrilioRootNode(IBackNode parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it affect later
        /// active-node selection.
        /// </summary>
        public Dictionary<ProjectFileReaderEnum, Dictionary<ModuleRootNodeModelType, object>> ModulesRootNodes
        {
            get { return _modulesRootNodes; }
        }

        public object GetModuleActiveRootBackNode(ProjectFileReaderEnum moduleType)
        {
            var projectData = BackNodeProjectData as ProjectRootData;

            // Returns null when the module was never attached, or when the project data is not a
            // ProjectRootData.
            if ((!_modulesRootNodes.ContainsKey(moduleType)) || (projectData == null)) return null;

            bool isCollectSystemEnabled = projectData.ModuleData.CollectionSystem;

            object rootBackNode = null;
            // For example, a module attached with Static and Dynamic entries returns Dynamic when
            // the flag is on, because it has no Integrated entry. With the flag off it returns
            // Static.
            if (isCollectSystemEnabled)
            {
                rootBackNode = _modulesRootNodes[moduleType].ContainsKey(ModuleRootNodeModelType.Integrated)
                                   ? _modulesRootNodes[moduleType][ModuleRootNodeModelType.Integrated]
                                   : _modulesRootNodes[moduleType].ContainsKey(ModuleRootNodeModelType.Dynamic)
                                         ? _modulesRootNodes[moduleType][ModuleRootNodeModelType.Dynamic]
                                         : null;
            }
            else
            {
                // With the flag off, Integrated entries are ignored; if neither Static nor Dynamic
                // is present, the result is null.
                rootBackNode = _modulesRootNodes[moduleType].ContainsKey(ModuleRootNodeModelType.Static)
                                   ? _modulesRootNodes[moduleType][ModuleRootNodeModelType.Static]
                                   : _modulesRootNodes[moduleType].ContainsKey(ModuleRootNodeModelType.Dynamic)
                                         ? _modulesRootNodes[moduleType][ModuleRootNodeModelType.Dynamic]
                                         : null;
            }

            return rootBackNode;
        }


        /// <summary>
        /// Results follow dictionary enumeration order. Modules whose lookup yields null are
        /// skipped, so the list can be shorter than the module count or empty.
        /// </summary>
        public List<object> GetModulesActiveRootBackNode()
        {
            var rootNodes = new List<object>();
            foreach (var rootNode in _modulesRootNodes)
            {
                object backNode = GetModuleActiveRootBackNode(rootNode.Key);
                if (backNode != null)
                {
                    rootNodes.Add(backNode);
                }
            }

            return rootNodes;
        }

        /// <summary>
        /// The inner dictionary is created on the first attach for a module. Attaching the same
        /// model type twice for one module throws ArgumentException from Dictionary.Add.
        /// </summary>
        public void AttachModuleRootNode(ProjectFileReaderEnum rootKeyName, ModuleRootNodeModelType modelType,
                                         object backNode)
        {
            if (_modulesRootNodes.ContainsKey(rootKeyName))
                _modulesRootNodes[rootKeyName].Add(modelType, backNode);
            else
                _modulesRootNodes.Add(rootKeyName, new Dictionary<ModuleRootNodeModelType, object>
                    {
                        {modelType, backNode}
                    });
        }

        public string GetDbInfoString()
        {
            var projectRootData = BackNodeProjectData as ProjectRootData;
            if (projectRootData != null)
            {
                var globalData = projectRootData.ModuleData;

                // Any DBType other than Spatialite is formatted as the server case, with server
                // and database names instead of a file path.
                return globalData.DBType == DBTypes.Spatialite
                           ? string.Format("SpatiaLite, {0}", globalData.DBFilePath)
                           : string.Format("PostGIS, {0}, {1}", globalData.ServerName, globalData.DBName);
            }

            return null;
        }

        /// <summary>
        /// Supplies the ProjectRootData instance that the lookups above cast the project data to.
        /// </summary>
        protected override void InitBackNodeData()
        {
            NodeProjectData = new ProjectRootData();
        }
    }
}
