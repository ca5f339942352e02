namespace ePerformance.View
{
    /// <summary>
    /// Raised by ExpressView when the user switches the advanced mode on or off.
    /// </summary>
    public delegate void AdvanceModeSwitchEventHandler(object sender, bool advanceModeEnabled);
}
