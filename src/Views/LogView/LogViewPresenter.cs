namespace LANNOLOR.Welrilio.SysCommonModule.Views.LogView
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraBars.Docking;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.SysCommonModule.Properties;
    using Microsoft.Practices.CompositeUI.EventBroker;
    using Microsoft.Practices.CompositeUI.SmartParts;
    using Microsoft.Practices.ObjectBuilder;
    using CABDevExpress.SmartPartInfos;

    using Image = System.Drawing.Image;

    public class LogViewPresenter : Presenter<ILogView>
    {
        /// <summary>
        /// Called when the view is ready
        /// </summary>
        public override void OnViewReady()
        {
            base.OnViewReady();
        }

        /// <summary>
        /// Called when a tab page is closing
        /// </summary>
        public override void OnCloseView()
        {
            base.CloseView();
        }

        /// <summary>
        /// A DockManagerSmartPartInfo docks the log at the bottom, as a tab of the panel named
        /// "TSPlotView". Any other type gets a second instance; it is filled in only if it is a
        /// navbar group info, otherwise null is returned.
        /// </summary>
        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            var xImageSPI = Activator.CreateInstance(smartPartInfoType) as DockManagerSmartPartInfo;
            if (xImageSPI != null)
            {
                xImageSPI.Name = "LogView";
                xImageSPI.ParentPanelName = "TSPlotView";
                xImageSPI.Title = "Log View";
                xImageSPI.Dock = DockingStyle.Bottom;
                xImageSPI.Tabbed = true;
            }
            else
            {
                // The first instance was not of this type, so a fresh instance is created for the
                // second check.
                var xGroupSPI = Activator.CreateInstance(smartPartInfoType) as XtraNavBarGroupSmartPartInfo;
                if (xGroupSPI != null)
                {
                    xGroupSPI.Title = "Log View";
                    xGroupSPI.LargeImage = Resources.WelrilioLogView;
                    xGroupSPI.SmallImage = Resources.WelrilioLogView;
                }
                return xGroupSPI;
            }
            return xImageSPI;
        }

        /// <summary>
        /// Shell form is available
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event arguments</param>
        [EventSubscription("ShellFormLoading", ThreadOption.Publisher)]
        public void ShellFormLoading(object sender, EventArgs e)
        {
            View.ShellForm = (Control) sender;
        }

        /// <summary>
        /// Add user information to the log view.
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Object for subscribing to information about a log event. Define the event's time stamp, log severity and log message.</param>
        [EventSubscription("AddLogInfo", ThreadOption.Publisher)]
        public void AddLogInfoEventHandler(object sender, EventArgs<LogViewInfo> e)
        {
            View.AddLogInfo(e.Data);
        }

        /// <summary>
        /// Reset log list when the project is Closed event is raised.
        /// </summary>
        [EventSubscription("topic://Shell/ProjectClosing", ThreadOption.Publisher)]
        public void ResetLogView(object sender, EventArgs e)
        {
            View.ResetLogView();
        }


    }
}
