namespace LANNOLOR.Welrilio.SysCommonModule.Interface.Services
{
    /// <summary>
    /// The open project's state for other modules: its modified mark and the shell caption.
    /// </summary>
    public interface IProjectStatusManager
    {
        bool ProjectModified { get; }

        bool MDBImportOngoing { get; }

        void SetModified(bool bModified = true);

        void UpdateShellCaptionText();
    }
}
