/*
 * A fixed-size modal dialog that collects a grid side length, a database login and a model. Its OK
 * and Cancel buttons set the dialog result, and callers read the choices through the read-only
 * properties once it closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;

namespace LANNOLOR.Welrilio.SysCommonModule.Forms
{
    /// <summary>
    /// Asks for the test database that Ctrl+F11 builds: nodes per side of the grid, the PostgreSQL
    /// user and password, and the model whose tables are filled.
    /// </summary>
    public class CreateDBForm : Form
    {
        private NumericUpDown numericNodeSideCount;
        private TextBox textBoxUserName;
        private TextBox textBoxPassword;
        private ComboBox comboBoxModel;

        public CreateDBForm()
        {
            InitializeComponent();
            comboBoxModel.Items.AddRange(new object[] { MUModelOption.MIKEURBAN, MUModelOption.MIKEURBANWATERDISTRIBUTION });
            // Selecting the first entry here keeps Model from unboxing a null selection. The
            // drop-down list style also bars typed text.
            comboBoxModel.SelectedIndex = 0;
        }

        public int nodeSideCount
        {
            get { return (int)numericNodeSideCount.Value; }
        }

        public string DbUsername
        {
            get { return textBoxUserName.Text; }
        }

        public string DbPasswd
        {
            get { return textBoxPassword.Text; }
        }

        public MUModelOption Model
        {
            get { return (MUModelOption)comboBoxModel.SelectedItem; }
        }

        private void InitializeComponent()
        {
            numericNodeSideCount = new NumericUpDown { Name = "numericNodeSideCount", Minimum = 1, Maximum = 1000, Value = 100 };
            textBoxUserName = new TextBox { Name = "textBoxUserName", Text = "postgres" };
            textBoxPassword = new TextBox { Name = "textBoxPassword", UseSystemPasswordChar = true };
            comboBoxModel = new ComboBox { Name = "comboBoxModel", DropDownStyle = ComboBoxStyle.DropDownList };
            var buttonOk = new Button { Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            AddRow(layout, "Nodes per side:", numericNodeSideCount);
            AddRow(layout, "User name:", textBoxUserName);
            AddRow(layout, "Password:", textBoxPassword);
            AddRow(layout, "Model:", comboBoxModel);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOk);
            layout.Controls.Add(buttons);
            layout.SetColumnSpan(buttons, 2);

            Text = "Create test database";
            ClientSize = new Size(320, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.Add(layout);
        }

        private static void AddRow(TableLayoutPanel layout, string caption, Control input)
        {
            input.Dock = DockStyle.Fill;
            // The table has two columns, so each label and the input after it fill one row.
            layout.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(input);
        }
    }
}
