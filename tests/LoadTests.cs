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
                Assert.True(_shell.Item(caption).Enabled, caption);
            foreach (string caption in new[] { "Close project", "Save project to the database", "Save as", "Import SOBEK 2 MDB file", "Undo", "Redo" })
                Assert.False(_shell.Item(caption).Enabled, caption);
            Assert.Equal(new[] { "Undo/redo:", "Views:", "Options:", "ProjectFile:", "ManageModel:", "Exit:" }.OrderBy(s => s),
                _shell.Ui(() => ShellFixture.Items(_shell.Shell).Select(i => i.Text).Where(t => t != null && t.EndsWith(":")).OrderBy(s => s).ToArray()));

            var root = _shell.Shell.RootWorkItem;
            Assert.IsType<LANNOLOR.Welrilio.SysCommonModule.Services.ProjectStatusManager>(root.Services.Get<IProjectStatusManager>());
            var module = (ControlledWorkItem<ModuleController>)root.WorkItems["SysCommonModule"];
            Assert.NotNull(module.Controller);
            Assert.True(module.SmartParts.Contains("LogView"));
            Assert.NotNull(InterceptKeys.KeysCallback);
        }
    }
}
