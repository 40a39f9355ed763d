using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.SysCommonModule.Interface.Services;
using Xunit;

namespace Tests
{
    [Collection("Shell")]
    public class LoadTests
    {
        private readonly ShellFixture _shell;

        public LoadTests(ShellFixture shell) { _shell = shell; }

        [Fact]
        public void Scratch()
        {
            System.Console.WriteLine("LOC: " + typeof(Welrilio.StandInShell.ShellForm).Assembly.Location + " " + string.Join(",", System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(typeof(Welrilio.StandInShell.ShellForm).Assembly.Location), "LANNOLOR.Welrilio.*Module.dll")));
            System.Console.WriteLine("ITEMS: " + string.Join(",", _shell.Ui(() => ShellFixture.Items(_shell.Shell).Select(i => i.Text).ToArray())));
            System.Console.WriteLine("CONTROLS: " + string.Join(",", _shell.Ui(() => ShellFixture.Controls<Control>(_shell.Shell).Select(i => i.GetType().Name).ToArray())));
            _shell.Answer(f => { System.Console.WriteLine("DIALOG " + f.GetType().FullName + " " + f.Text); foreach (var c in ShellFixture.Controls<Control>(f)) System.Console.WriteLine("  " + c.GetType().Name + " '" + c.Text + "' " + c.Name); f.DialogResult = DialogResult.Cancel; });
            _shell.Click("Open");
            _shell.Answer(f => { System.Console.WriteLine("DIALOG " + f.GetType().FullName + " " + f.Text); foreach (var c in ShellFixture.Controls<Control>(f)) System.Console.WriteLine("  " + c.GetType().Name + " '" + c.Text + "' " + c.Name); f.DialogResult = DialogResult.Yes; });
            _shell.Do(() => System.Console.WriteLine("MB returned " + MessageBox.Show("hello", "cap", MessageBoxButtons.YesNo)));
        }
    }
}
