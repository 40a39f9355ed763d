/*
 * Contract for a log view that is handed a shell control, takes log entries and can be reset.
 */
using LANNOLOR.Welrilio.Infrastructure.Interface;
using System.Windows.Forms;

namespace LANNOLOR.Welrilio.SysCommonModule.Views.LogView
{
    public interface ILogView
    {
        Control ShellForm
        {
            set;
        }

        void AddLogInfo(LogViewInfo info);

        void ResetLogView();
    }
}
