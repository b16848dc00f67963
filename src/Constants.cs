using System.Windows;
using System.Windows.Controls;

namespace MultiBackgrounds
{
    public enum ErrorMessage
    {
        ErrorFailedCreateDirectory,
        ErrorFailedSaveImageFile,
        ErrorFailedSaveSettingsFile,
        ErrorFailedOpenImageFile,
        ErrorFailedCreateDirectoryAndApplyBackground,
        ErrorFailedSaveImageFileAndApplyBackground,
        ErrorFailedSaveSettingsFileAndApplyBackground,
        ErrorFailedOpenImageFileAndApplyBackground,
        ErrorFailedCreateDirectoryAndBackToBackgroundsList,
        ErrorFailedSaveImageFileAndBackToBackgroundsList,
        ErrorFailedSaveSettingsFileAndBackToBackgroundsList,
        ErrorFailedOpenImageFileAndBackToBackgroundsList,
        ErrorCantEdit,
    }

    /// <summary>
    /// The number groups matter: 0–1 are free position, 10–13 fit one monitor and 20–23 fit all
    /// monitors. The DefaultFitPosition setting keeps the raw values 10–13, so these numbers must
    /// not change.
    /// </summary>
    public enum FitPos
    {
        FreePositionFreeAspect,
        FreePositionFixAspect,
        FitMonitorFreeAspect = 10,
        FitMonitorFixAspectTopOrLeft,
        FitMonitorFixAspectCenter,
        FitMonitorFixAspectBottomOrRight,
        FitAllMonitorFreeAspect = 20,
        FitAllMonitorFixAspectTopOrLeft,
        FitAllMonitorFixAspectCenter,
        FitAllMonitorFixAspectBottomOrRight
    }

    public enum NaviIcon
    {
        BackgroundsList,
        OneImage,
        Settings,
        SlideShow
    }
}
