/*
 * Checks what loading the module leaves in the shared shell: which captions are enabled or
 * disabled at load, the exact keys ending in a colon, the service behind IProjectStatusManager,
 * the module work item with its controller and LogView, and the InterceptKeys callback.
 */
using System.Linq;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.SysCommonModule;
using LANNOLOR.Welrilio.SysCommonModule.Interface.Services;
using LANNOLOR.Welrilio.SysCommonModule.Views.LogView;
using Xunit;

namespace Tests
{
    [Collection("Shell")]
    public class LoadTests
    {
        private readonly ShellFixture _shell;

        public LoadTests(ShellFixture shell) { _shell = shell; }

        [Fact]
        public void LoadingTheModuleAddsItsItemsAndServices()
        {
            foreach (string caption in new[] { "New", "Open", "View log", "Multiple editors", "Exit", "Most recent files" })
                Assert.True(_shell.EnabledAtLoad[caption], caption);
            foreach (string caption in new[] { "Close project", "Save project to the database", "Save as", "Import SOBEK 2 MDB file", "Undo", "Redo" })
                Assert.False(_shell.EnabledAtLoad[caption], caption);
            // The colon-ending keys are sorted before the comparison, so the expected array must
            // be alphabetical, and any extra, missing or renamed key fails.
            Assert.Equal(new[] { "Exit:", "ManageModel:", "Options:", "ProjectFile:", "Undo/redo:", "Views:" },
                _shell.EnabledAtLoad.Keys.Where(t => t.EndsWith(":")).OrderBy(t => t));

            var root = _shell.Shell.RootWorkItem;
            Assert.IsType<LANNOLOR.Welrilio.SysCommonModule.Services.ProjectStatusManager>(root.Services.Get<IProjectStatusManager>());
            var module = (ControlledWorkItem<ModuleController>)root.WorkItems["SysCommonModule"];
            Assert.NotNull(module.Controller);
            Assert.True(module.SmartParts.Contains("LogView"));
            Assert.NotNull(InterceptKeys.KeysCallback);
        }
    }
}
