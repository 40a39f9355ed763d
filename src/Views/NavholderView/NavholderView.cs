/*
 * Dockable user control that hosts a navigation-bar workspace and registers it with its work item
 * once loaded. The work item is injected as a service dependency. On Load, the workspace is added
 * under the key "NavBarWorkspace", so the injection must happen before Load. GetSmartPartInfo
 * tells the docking manager to place the control on the right with a fixed title.
 */
using CABDevExpress.SmartPartInfos;
using CABDevExpress.Workspaces;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANNOLOR.Welrilio.SysCommonModule.Views.NavholderView
{
    [SmartPart]
    public class NavholderView : UserControl, ISmartPartInfoProvider
    {
        private IContainer components;
        private XtraNavBarWorkspace navBarWorkspace;

        public NavholderView()
        {
            InitializeComponent();
            // Replaces the default navigation bar look with the toolbox-style view after designer
            // setup.
            navBarWorkspace.View = new DevExpress.XtraNavBar.ViewInfo.VSToolBoxViewInfoRegistrator();
        }

        [ServiceDependency]
        public WorkItem WorkItem
        {
            get { return workItem; }
            set { workItem = value; }
        }

        #region ISmartPartInfoProvider Members
        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // If the requested type is not a DockManagerSmartPartInfo, the cast gives null and
            // null is returned.
            DockManagerSmartPartInfo info = Activator.CreateInstance(smartPartInfoType) as DockManagerSmartPartInfo;
            if(info != null)
            {
                info.Title = "Nav View";
                info.Dock = DevExpress.XtraBars.Docking.DockingStyle.Right;
            } 
            return info;
        }
        #endregion

        private Microsoft.Practices.CompositeUI.WorkItem workItem;
        private void NavholderView_Load(object sender, EventArgs e)
        {
            this.WorkItem.Workspaces.Add(this.navBarWorkspace, "NavBarWorkspace");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.navBarWorkspace = new XtraNavBarWorkspace();
            ((ISupportInitialize)this.navBarWorkspace).BeginInit();
            this.SuspendLayout();
            // 
            // navBarWorkspace
            // 
            this.navBarWorkspace.ActiveGroup = null;
            this.navBarWorkspace.Dock = DockStyle.Fill;
            this.navBarWorkspace.Location = new System.Drawing.Point(0, 0);
            this.navBarWorkspace.Name = "navBarWorkspace";
            this.navBarWorkspace.OptionsNavPane.ExpandedWidth = 264;
            this.navBarWorkspace.Size = new System.Drawing.Size(264, 363);
            this.navBarWorkspace.TabIndex = 0;
            // 
            // NavholderView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.navBarWorkspace);
            this.Name = "NavholderView";
            this.Size = new System.Drawing.Size(264, 363);
            this.Load += new EventHandler(this.NavholderView_Load);
            ((ISupportInitialize)this.navBarWorkspace).EndInit();
            this.ResumeLayout(false);
        }
    }
}
