/*
 * Shows log entries in a read-only grid with severity, message and time columns. Its context menu
 * offers clear, a text filter and a severity filter. Entries arrive through AddLogInfo, which
 * marshals to the UI thread using the shell control given to ShellForm. AddLogRow caps the grid at
 * 2000 rows and hides rows that fail IsFilteredIn, and changing either filter re-evaluates every
 * row. The presenter is injected through Presenter, must be set before the control loads, and
 * supplies the smart part info.
 */
namespace LANNOLOR.Welrilio.SysCommonModule.Views.LogView
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.SysCommonModule.Properties;
    using Microsoft.Practices.CompositeUI.SmartParts;
    using Microsoft.Practices.ObjectBuilder;

    [SmartPart]
    public class LogView : UserControl, ILogView, ISmartPartInfoProvider
    {
        /// <summary>
        /// Used only to test for and perform cross-thread marshalling. Until it is set, incoming
        /// log entries are dropped.
        /// </summary>
        private Control _shell;
        private LogViewPresenter _presenter;

        public LogView()
        {
            InitializeComponent();
            
            // Initialize severities combo
            toolStripComboBoxSeverity.Items.Add("All");
            // Enum.GetNames lists names in order of underlying value: Critical, Error, Warning,
            // Information, Verbose, then the activity types.
            string[] severities = Enum.GetNames(typeof(TraceEventType));
            toolStripComboBoxSeverity.Items.AddRange(severities);
            // With "All" at index 0, index 4 is Information, so the view starts showing only
            // Information entries.
            toolStripComboBoxSeverity.SelectedIndex = 4; //Information
        }

        /// <summary>
        /// On Load event handler.
        /// </summary>
        /// <param name="e">Event argument</param>
        protected override void OnLoad(EventArgs e)
        {
            // Needs the presenter already injected; otherwise this call fails when the control
            // loads.
            _presenter.OnViewReady();
            toolStripTextBoxSearch.ToolTipText = "Please type log message filter text here.";
            toolStripComboBoxSeverity.ToolTipText = "Please select a log severity filter.";
            base.OnLoad(e);
        }

        /// <summary>
        /// Call to get information about an instance of smart part info.
        /// </summary>
        /// <param name="smartPartInfoType">Smart part information type.</param>
        /// <returns>A instance of smart info.</returns>
        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        /// <summary>
        /// Get/Set a shell form
        /// </summary>
        public Control ShellForm
        {
            set { _shell = value; }
        }

        /// <summary>
        /// Thread safe add log info to data grid.
        /// </summary>
        /// <param name="info">Log information instance includes time stamp, severity and information message.</param>
        public void AddLogInfo(LogViewInfo info)
        {
            if (_shell == null)
                return;

            // BeginInvoke queues the row addition on the shell's UI thread and returns without
            // waiting, so rows appear asynchronously.
            if (_shell.InvokeRequired)
                _shell.BeginInvoke((Action)(() => AddLogRow(info.Severity, info.Msg)));
            else
                AddLogRow(info.Severity, info.Msg);
        }

        /// <summary>
        /// Add data in 3 columns
        /// </summary>
        /// <param name="severity">Level of log severity</param>
        /// <param name="logMsg">Log message</param>
        private void AddLogRow(TraceEventType severity, string logMsg)
        {
            // Limit to 2000 items. Remove oldest if max limit is exceeded
            if (dataGridView.RowCount == 2000)
                dataGridView.Rows.RemoveAt(0);

            // Add new row
            int newRowIdx = dataGridView.Rows.Add();
            // The cell order must match the column order. The filter handlers read cell 0 back as
            // TraceEventType and cell 1 as the message.
            var newRow = dataGridView.Rows[newRowIdx];
            newRow.Cells[0].Value = severity;
            newRow.Cells[1].Value = logMsg;
            newRow.Cells[2].Value = DateTime.Now;
            // Rows that fail the current filters are still stored, only hidden, so changing the
            // filters later can reveal them.
            newRow.Visible = IsFilteredIn(severity, logMsg);

            // If visible -> make it the current row. If we get -1 then nothing is visible to the user.
            var lastVisibleRow = dataGridView.Rows.GetLastRow(DataGridViewElementStates.Visible);
            // GetLastRow returns -1 when no row is visible; in that case the current cell is left
            // unchanged.
            if (lastVisibleRow >= 0)
                dataGridView.CurrentCell = dataGridView.Rows[lastVisibleRow].Cells[0];
        }

        /// <summary>
        /// Filter by the check logic
        /// </summary>
        /// <param name="severity">Severity level of TraceEventType : Verbose, Information, Warning, Error, Critical</param>
        /// <param name="logMsg">Log Message as string</param>
        /// <returns>true or false</returns>
        private bool IsFilteredIn(TraceEventType severity, string logMsg)
        {
            // The severity filter is an exact match, not a threshold. With Information selected,
            // Warning and Error rows are hidden too.
            if (toolStripComboBoxSeverity.SelectedIndex != 0 && severity.ToString() != (string)toolStripComboBoxSeverity.SelectedItem)
                return false;

            // An empty search text matches every message, because IndexOf of an empty string
            // returns 0.
            if (logMsg.IndexOf(toolStripTextBoxSearch.Text, StringComparison.OrdinalIgnoreCase) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Resets the log view
        /// </summary>
        public void ResetLogView()
        {
            dataGridView.Rows.Clear();
        }

        /// <summary>
        /// Filter log messages by text
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event argument</param>
        private void toolStripTextBoxSearch_TextChanged(object sender, EventArgs e)
        {
            // Re-applies both filters to every existing row, hiding or showing them in place.
            foreach (DataGridViewRow row in dataGridView.Rows)
                row.Visible = IsFilteredIn((TraceEventType)row.Cells[0].Value, row.Cells[1].Value.ToString());
        }

        /// <summary>
        /// Filter log events by severity
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event argument</param>
        private void toolStripComboBoxSeverity_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView.Rows)
                row.Visible = IsFilteredIn((TraceEventType)row.Cells[0].Value, row.Cells[1].Value.ToString());
        }

        /// <summary>
        /// Clear all errors
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event argument</param>
        private void toolStripMenuItemClear_Click(object sender, EventArgs e)
        {
            dataGridView.Rows.Clear();
        }

        #region Visual Studio Creator Codes

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The presenter's lifetime is tied to the view: it is disposed here with the
                // control.
                if (_presenter != null)
                    _presenter.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBoxSearch;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxSeverity;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLogMsgFilter;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private DataGridViewTextBoxColumn colLogSeverity;
        private DataGridViewTextBoxColumn colLogMsg;
        private DataGridViewTextBoxColumn colLogTimeStamp;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.colLogSeverity = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLogMsg = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLogTimeStamp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemClear = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemLogMsgFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripTextBoxSearch = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripComboBoxSeverity = new System.Windows.Forms.ToolStripComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colLogSeverity,
            this.colLogMsg,
            this.colLogTimeStamp});
            this.dataGridView.ContextMenuStrip = this.contextMenuStrip;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView.Size = new System.Drawing.Size(340, 325);
            this.dataGridView.TabIndex = 0;
            // 
            // colLogSeverity
            // 
            this.colLogSeverity.FillWeight = 10F;
            this.colLogSeverity.HeaderText = "Type";
            this.colLogSeverity.MinimumWidth = 50;
            this.colLogSeverity.Name = "colLogSeverity";
            this.colLogSeverity.ReadOnly = true;
            // 
            // colLogMsg
            // 
            this.colLogMsg.HeaderText = "Message";
            this.colLogMsg.MinimumWidth = 150;
            this.colLogMsg.Name = "colLogMsg";
            this.colLogMsg.ReadOnly = true;
            // 
            // colLogTimeStamp
            // 
            this.colLogTimeStamp.FillWeight = 20F;
            this.colLogTimeStamp.HeaderText = "Time stamp";
            this.colLogTimeStamp.MinimumWidth = 50;
            this.colLogTimeStamp.Name = "colLogTimeStamp";
            this.colLogTimeStamp.ReadOnly = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemClear,
            this.toolStripSeparator1,
            this.toolStripMenuItemLogMsgFilter,
            this.toolStripTextBoxSearch,
            this.toolStripComboBoxSeverity});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(182, 128);
            // 
            // toolStripMenuItemClear
            // 
            this.toolStripMenuItemClear.Name = "toolStripMenuItemClear";
            this.toolStripMenuItemClear.Size = new System.Drawing.Size(181, 22);
            this.toolStripMenuItemClear.Text = "Clear all logs";
            this.toolStripMenuItemClear.Click += new System.EventHandler(this.toolStripMenuItemClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(178, 6);
            // 
            // toolStripMenuItemLogMsgFilter
            // 
            this.toolStripMenuItemLogMsgFilter.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripMenuItemLogMsgFilter.Enabled = false;
            this.toolStripMenuItemLogMsgFilter.Name = "toolStripMenuItemLogMsgFilter";
            this.toolStripMenuItemLogMsgFilter.Size = new System.Drawing.Size(181, 22);
            this.toolStripMenuItemLogMsgFilter.Text = "Log filter:";
            // 
            // toolStripTextBoxSearch
            // 
            this.toolStripTextBoxSearch.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.toolStripTextBoxSearch.Name = "toolStripTextBoxSearch";
            this.toolStripTextBoxSearch.Size = new System.Drawing.Size(120, 23);
            this.toolStripTextBoxSearch.TextChanged += new System.EventHandler(this.toolStripTextBoxSearch_TextChanged);
            // 
            // toolStripComboBoxSeverity
            // 
            this.toolStripComboBoxSeverity.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.toolStripComboBoxSeverity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxSeverity.Name = "toolStripComboBoxSeverity";
            this.toolStripComboBoxSeverity.Size = new System.Drawing.Size(121, 23);
            this.toolStripComboBoxSeverity.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxSeverity_SelectedIndexChanged);
            // 
            // LogView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Name = "LogView";
            this.Size = new System.Drawing.Size(340, 325);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.contextMenuStrip.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Presenter creator codes
        /// </summary>
        [CreateNew]
        public LogViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                // The back-link lets the presenter's event handlers call into this control through
                // View.
                _presenter.View = this;
            }
        }
    }
}
