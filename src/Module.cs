/*
 * Module entry point: the module manager builds it with the root work item injected, and Load adds
 * a child controlled work item named SysCommonModule under that root and starts its
 * ModuleController.
 */
using LANNOLOR.Welrilio.SysCommonModule;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;
using LANNOLOR.Welrilio.Infrastructure.Interface;

namespace LANNOLOR.Welrilio.SysCommonModule
{
    /// <summary>
    /// public class module.
    /// </summary>
    public class Module : ModuleInit
    {
        #region private fields
        private WorkItem _rootWorkItem;
        #endregion

        [InjectionConstructor]
        public Module([ServiceDependency] WorkItem rootWorkItem)
        {
            _rootWorkItem = rootWorkItem;
        }

        public override void Load()
        {
            // Called when the Module is loaded by the Module Manager
            base.Load();
            // AddNew creates the child work item and its controller inside the root before Run is
            // called on it.
            ControlledWorkItem<ModuleController> module =
                 _rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>("SysCommonModule");
            module.Controller.Run();
        }
    }
}
