namespace MultiBackgrounds.Lang
{
    /// <summary>
    /// The messages that the edit page shows through <see cref="MainWindow.ShowErrorMessage(int)"/>,
    /// each tied to the <see cref="ErrorMessage"/> text that fits where it is used.
    /// </summary>
    public enum MessageBoxError
    {
        // Applying the background failed (apply codes 0 to 3).
        SetWallpaperError = (int)ErrorMessage.ErrorFailedCreateDirectoryAndApplyBackground,
        SetWallpaperSaveImageError = (int)ErrorMessage.ErrorFailedSaveImageFileAndApplyBackground,
        SetWallpaperSaveSettingsError = (int)ErrorMessage.ErrorFailedSaveSettingsFileAndApplyBackground,
        SetWallpaperCannotReadImageError = (int)ErrorMessage.ErrorFailedOpenImageFileAndApplyBackground,
        // Loading an image failed (image-load codes 0 to 3) and the page goes back to the list.
        GetImageError = (int)ErrorMessage.ErrorFailedCreateDirectoryAndBackToBackgroundsList,
        GetImageSaveImageError = (int)ErrorMessage.ErrorFailedSaveImageFileAndBackToBackgroundsList,
        GetImageSaveSettingsError = (int)ErrorMessage.ErrorFailedSaveSettingsFileAndBackToBackgroundsList,
        GetImageCannotReadImageError = (int)ErrorMessage.ErrorFailedOpenImageFileAndBackToBackgroundsList,
        // An image's size could not be read and the page goes back to the list.
        CalcImagePositionError = (int)ErrorMessage.ErrorFailedOpenImageFileAndBackToBackgroundsList,
    }
}
