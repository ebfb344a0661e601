namespace InTheHand.WindowsMobile.PocketOutlook.ContextMenus
{
    /// <summary>
    /// Handles the click of a <see cref="MenuExtension"/>.
    /// </summary>
    public delegate void MenuExtensionEventHandler(object sender, MenuExtensionEventArgs e);
}
