using System;

namespace WelveRex
{
    /// <summary>
    /// What DebugConsole.Execute reports to the console window: Success plays the confirm sound
    /// instead of the invalid one, and Close closes the window.
    /// </summary>
    [Flags]
    enum CommandResult
    {
        Success = 1,
        Close = 2
    }
}
