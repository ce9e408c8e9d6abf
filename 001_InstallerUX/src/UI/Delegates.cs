namespace InstallerUX.UI
{

    /// <summary>
    /// Represents the method that will handle the TextClickedEvent.
    /// </summary>
    /// <param name="sender"><see cref="ProgressScreenText"/> instance in which the user performed click.</param>
    public delegate void TextClickedEventHandler(ProgressScreenText sender);

    /// <summary>
    /// Represents the method that will handle the ScreenTextClickedEvent.
    /// </summary>
    /// <param name="screen"><see cref="ProgressScreen"/> instance which store the <see cref="ProgressScreenText"/> instance.</param>
    /// <param name="url">URL which will be navigated to.</param>
    public delegate void ScreenTextClickedEventHandler(ProgressScreen screen, string url);

    /// <summary>
    /// Represents the method that will handle the OpenLinkRequestedEvent.
    /// </summary>
    /// <param name="url">URL to open.</param>
    public delegate void OpenLinkRequestedEventHandler(string url);
}
