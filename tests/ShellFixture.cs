/*
 * Hosts the application shell on its own STA thread for every test in the "Shell" collection and
 * lets the tests drive it like a user. Tests queue answers for modal dialogs, then call Click or
 * Do. A Windows Forms timer on the UI thread ticks every 100 ms and hands each newly seen modal
 * form the next queued answer, or cancels the form and records its caption in Unanswered. Do then
 * checks that nothing went unanswered and no answer was left over. Menu and toolbar items are
 * found by caption through a recursive walk of the shell's controls, and all UI access goes
 * through Control.Invoke.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.SetupCommon;
using LANNOLOR.Welrilio.SysCommonModule;
using LANNOLOR.Welrilio.SysCommonModule.Interface.Services;
using LANNOLOR.Welrilio.SysCommonModule.Services;
using Microsoft.Practices.CompositeUI.EventBroker;
using Welrilio.StandInShell;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start program as a user has it: ShellForm.Start on its own UI thread, run by
    /// Application.Run. Dialogs that the jobs open are answered by the answers a test queued; a
    /// dialog that nobody answered is cancelled and recorded. User settings go to a scratch folder.
    /// </summary>
    public sealed class ShellFixture : IDisposable
    {
        /// <summary>
        /// A new folder for each run, so files and settings never collide with an earlier run.
        /// </summary>
        public static readonly string Scratch = Path.Combine(Path.GetTempPath(), "welrilio-tests-" + Guid.NewGuid().ToString("N"));
        private readonly ConcurrentQueue<Action<Form>> _answers = new ConcurrentQueue<Action<Form>>();
        /// <summary>
        /// Forms already answered or cancelled; without this set, the timer would answer a dialog
        /// again on each tick while it is still closing.
        /// </summary>
        private readonly HashSet<Form> _seen = new HashSet<Form>();

        public ShellFixture()
        {
            Directory.CreateDirectory(Scratch);
            // Set before the shell thread starts, so the shell sees it from the start.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Scratch, "settings"));
            KeptRecentFile = Path.Combine(Scratch, "kept.amp");
            File.WriteAllText(KeptRecentFile, "");
            // The list holds one existing file and one that never exists, so the recent-files test
            // can check that loading drops the missing entry.
            Settings.Default.RecentFileList = "2;" + KeptRecentFile + ";" + Path.Combine(Scratch, "gone.amp");
            var ready = new ManualResetEvent(false);
            // Windows Forms controls belong to the thread that creates them, so the shell is
            // created and run here and everything else reaches it through Invoke.
            var thread = new Thread(() =>
            {
                Shell = ShellForm.Start();
                // This timer ticks on the UI thread, so AnswerDialogs runs between messages,
                // including inside the nested message loop of a modal dialog.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                // ready is set when the window is first shown, after its handle exists, so Invoke
                // works from then on.
                Shell.Shown += (s, e) => ready.Set();
                Application.Run(Shell);
            });
            // STA is required for Windows Forms dialogs; as a background thread, it lets the test
            // process exit without closing the window.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(ready.WaitOne(60000), "the shell did not start");
            // This is read after startup, so it shows what loading did to the seeded list.
            RecentFileListAtLoad = Settings.Default.RecentFileList;
            // For each caption, records whether every item with that caption was enabled when the
            // shell came up; items without text are skipped.
            EnabledAtLoad = Ui(() => Items(Shell).Where(i => !string.IsNullOrEmpty(i.Text)).GroupBy(i => i.Text).ToDictionary(g => g.Key, g => g.All(i => i.Enabled)));
        }

        public ShellForm Shell { get; private set; }
        public string KeptRecentFile { get; private set; }
        public string RecentFileListAtLoad { get; private set; }
        public Dictionary<string, bool> EnabledAtLoad { get; private set; }
        public List<string> Unanswered { get; } = new List<string>();

        /// <summary>
        /// Invoke blocks until the UI thread has run the delegate, and rethrows any exception the
        /// delegate raised.
        /// </summary>
        public void Ui(Action action) { Shell.Invoke(action); }
        public T Ui<T>(Func<T> func) { return (T)Shell.Invoke(func); }

        /// <summary>Queues the answers to the next dialogs, in the order they open.</summary>
        public void Answer(params Action<Form>[] answers)
        {
            foreach (var answer in answers) _answers.Enqueue(answer);
        }

        /// <summary>Runs the action on the UI thread; every dialog it opens must have been answered.</summary>
        public void Do(Action action)
        {
            Ui(action);
            // The empty second Invoke is queued behind any messages the action posted, so those
            // run before the checks.
            Ui(() => { });
            Assert.Empty(Unanswered);
            // A leftover answer means fewer dialogs opened than expected, and it would otherwise
            // answer a dialog in a later test.
            Assert.True(_answers.IsEmpty, "a queued answer found no dialog");
        }

        public ModuleController Controller
        {
            // The module's work item is registered under the key SysCommonModule; the cast throws
            // if it has another type.
            get { return ((ControlledWorkItem<ModuleController>)Shell.RootWorkItem.WorkItems["SysCommonModule"]).Controller; }
        }

        public ProjectStatusManager StatusManager
        {
            get { return (ProjectStatusManager)Shell.RootWorkItem.Services.Get<IProjectStatusManager>(); }
        }

        public T Service<T>() { return Shell.RootWorkItem.Services.Get<T>(); }

        /// <summary>Publishes the topic on the UI thread, as another module of the host would.</summary>
        public void Fire(string topic, EventArgs e)
        {
            // Global scope publishes to subscribers in every work item, not only in the root.
            Ui(() => Shell.RootWorkItem.EventTopics[topic].Fire(this, e, null, PublicationScope.Global));
        }

        /// <summary>Closes the open project, answering No to saving it.</summary>
        public void CloseProject()
        {
            // Does nothing when no project is open, because Close project is then disabled.
            if (!Item("Close project").Enabled) return;
            // Only a modified project asks about saving, so the No is queued only then; otherwise
            // Click would fail on a leftover answer.
            if (StatusManager.ProjectModified) Answer(Reply(DialogResult.No));
            Click("Close project");
        }

        /// <summary>Opens a project file through Open and its file dialog.</summary>
        public void Open(string file)
        {
            // Closing first means the Open click raises only the file dialog.
            CloseProject();
            Answer(ChooseFile(file));
            Click("Open");
        }

        /// <summary>Answers a file dialog with that file.</summary>
        public static Action<Form> ChooseFile(string file)
        {
            return form =>
            {
                // The file name box is an editable ComboBox of exactly that type, not a subclass;
                // setting its text and clicking Open or Save accepts that path.
                Controls<ComboBox>(form).First(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox)).Text = file;
                Controls<Button>(form).First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            };
        }

        /// <summary>Answers the New project dialog: edits its settings, then OK.</summary>
        public static Action<Form> SetUp(Action<ProjectModuleSelectionData> edit)
        {
            return form =>
            {
                // Single fails unless the form has exactly one PropertyGrid; the edits go straight
                // into the object the grid shows, before OK closes the dialog.
                edit((ProjectModuleSelectionData)Controls<PropertyGrid>(form).Single().SelectedObject);
                form.DialogResult = DialogResult.OK;
            };
        }

        public static Action<Form> Reply(DialogResult result)
        {
            // Setting DialogResult on a modal form closes it with that result.
            return form => form.DialogResult = result;
        }

        /// <summary>
        /// Checks the condition on the UI thread every 100 ms and fails the test once the given
        /// number of seconds has passed.
        /// </summary>
        public void WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>The item shown on the shell's bars or menus with that caption.</summary>
        public ToolStripItem Item(string caption)
        {
            // Returns null when no item has that caption; if several items share it, the first
            // match wins.
            return Ui(() => Items(Shell).FirstOrDefault(i => i.Text == caption));
        }

        public void Click(string caption)
        {
            // First throws if no item has the caption; while PerformClick runs the item's
            // handlers, the timer answers the dialogs they open.
            Do(() => Items(Shell).First(i => i.Text == caption).PerformClick());
        }

        public static IEnumerable<ToolStripItem> Items(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                var strip = control as ToolStrip;
                // A ToolStrip yields all its items, drop-downs included, and its child controls
                // are not walked; any other control is searched recursively.
                foreach (ToolStripItem item in strip != null ? AllItems(strip.Items) : Items(control))
                    yield return item;
            }
        }

        public static IEnumerable<T> Controls<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T) yield return (T)control;
                // A matching control is returned and its children are still searched, so nested
                // matches are returned too.
                foreach (T child in Controls<T>(control)) yield return child;
            }
        }

        private static IEnumerable<ToolStripItem> AllItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Each item comes before its drop-down items, so captions in menus and submenus
                // are both found.
                yield return item;
                var dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                    foreach (ToolStripItem child in AllItems(dropDown.DropDownItems)) yield return child;
            }
        }

        private void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Skips the shell, hidden forms, modeless forms and forms already handled; for the
                // last group, _seen.Add returns false.
                if (form == Shell || !form.Visible || !form.Modal || !_seen.Add(form)) continue;
                Action<Form> answer;
                if (_answers.TryDequeue(out answer))
                    answer(form);
                else
                {
                    // The caption is kept so that Do's assertion can name the dialog; cancelling
                    // lets the code under test go on.
                    Unanswered.Add(form.Text);
                    form.DialogResult = DialogResult.Cancel;
                }
            }
        }

        public void Dispose()
        {
            // Deleting fails while files are still in use; the IOException is caught so disposal
            // does not fail the run.
            try { Directory.Delete(Scratch, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Every class marked [Collection("Shell")] shares one ShellFixture, created once and disposed
    /// after the collection's last test.
    /// </summary>
    [CollectionDefinition("Shell")]
    public class ShellCollection : ICollectionFixture<ShellFixture> { }
}
