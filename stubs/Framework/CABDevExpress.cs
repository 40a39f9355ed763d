// Stand-in for CABDevExpress (CABDevExpress.SmartPartInfos, CABDevExpress.Workspaces), the CAB
// workspaces for the DevExpress controls, which no package registry serves. Written from the
// module's callers and drawn with plain Windows Forms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace CABDevExpress.SmartPartInfos
{
    /// <summary>How a smart part is docked by the dock manager workspace.</summary>
    public class DockManagerSmartPartInfo : SmartPartInfo
    {
        public string Name { get; set; }
        public string ParentPanelName { get; set; }
        public DockingStyle Dock { get; set; }
        public bool Tabbed { get; set; }
    }

    /// <summary>How a smart part is shown as a group of the nav bar workspace.</summary>
    public class XtraNavBarGroupSmartPartInfo : SmartPartInfo
    {
        public Image LargeImage { get; set; }
        public Image SmallImage { get; set; }
    }
}

namespace CABDevExpress.Workspaces
{
    using CABDevExpress.SmartPartInfos;

    public class NavPaneOptions
    {
        public int ExpandedWidth { get; set; }
    }

    /// <summary>A nav bar whose groups are the smart parts shown in it, titled by their infos.</summary>
    public class XtraNavBarWorkspace : Panel, IWorkspace, ISupportInitialize
    {
        private readonly List<object> _smartParts = new List<object>();
        private readonly Dictionary<object, GroupBox> _groups = new Dictionary<object, GroupBox>();

        public XtraNavBarWorkspace() { OptionsNavPane = new NavPaneOptions(); }

        public GroupBox ActiveGroup { get; set; }
        public NavPaneOptions OptionsNavPane { get; private set; }
        public object View { get; set; }

        public ReadOnlyCollection<object> SmartParts { get { return _smartParts.AsReadOnly(); } }

        public void Show(object smartPart)
        {
            if (!_smartParts.Contains(smartPart))
            {
                var provider = smartPart as ISmartPartInfoProvider;
                var info = provider != null ? provider.GetSmartPartInfo(typeof(XtraNavBarGroupSmartPartInfo)) : null;
                var control = (Control)smartPart;
                var group = new GroupBox { Text = info != null ? info.Title : control.Text, Dock = DockStyle.Fill };
                control.Dock = DockStyle.Fill;
                group.Controls.Add(control);
                Controls.Add(group);
                _groups.Add(smartPart, group);
                _smartParts.Add(smartPart);
            }
            ActiveGroup = _groups[smartPart];
            ActiveGroup.BringToFront();
        }

        public void Close(object smartPart)
        {
            GroupBox group;
            if (!_groups.TryGetValue(smartPart, out group)) return;
            Controls.Remove(group);
            _groups.Remove(smartPart);
            _smartParts.Remove(smartPart);
        }

        void ISupportInitialize.BeginInit() { SuspendLayout(); }
        void ISupportInitialize.EndInit() { ResumeLayout(); }
    }
}
