/*
 * Declares handler signatures for system-command and sizing notifications, and two enums whose
 * values are the Win32 WParam codes of WM_SYSCOMMAND and WM_SIZE, so code handling those messages
 * can cast a raw WParam to them.
 */
namespace Cyteren.WinClient.Forms.WebFormEvents
{
    public delegate void SysCommandEventHandler(object sender, SysCommandEventArgs e);

    public delegate void FormSizingEventHandler(object sender, FormSizingEventArgs e);

    /// <summary>
    /// WParam of WM_SYSCOMMAND.
    /// </summary>
    public enum SystemCommand
    {
        SC_SIZE = 0xF000,
        SC_MOVE = 0xF010,
        SC_MINIMIZE = 0xF020,
        SC_MAXIMIZE = 0xF030,
        SC_NEXTWINDOW = 0xF040,
        SC_PREVWINDOW = 0xF050,
        SC_CLOSE = 0xF060,
        SC_VSCROLL = 0xF070,
        SC_HSCROLL = 0xF080,
        SC_MOUSEMENU = 0xF090,
        SC_KEYMENU = 0xF100,
        SC_ARRANGE = 0xF110,
        SC_RESTORE = 0xF120,
        SC_TASKLIST = 0xF130,
        SC_SCREENSAVE = 0xF140,
        SC_HOTKEY = 0xF150,
        SC_DEFAULT = 0xF160,
        SC_MONITORPOWER = 0xF170,
        SC_CONTEXTHELP = 0xF180
    }

    /// <summary>
    /// WParam of WM_SIZE.
    /// </summary>
    public enum SizingRequest
    {
        SIZE_RESTORED = 0,
        SIZE_MINIMIZED = 1,
        SIZE_MAXIMIZED = 2,
        /// <summary>
        /// Values 3 and 4 report another window being restored or maximized, not a change of this
        /// window's own size.
        /// </summary>
        SIZE_MAXSHOW = 3,
        SIZE_MAXHIDE = 4
    }
}
