using RenmeLin.main;

namespace App.Properties
{
    /// <summary>
    /// Holds the running main window, set by MainForm's constructor.
    /// </summary>
    static class ClientUi
    {
        public static MainForm Current;
    }
}
