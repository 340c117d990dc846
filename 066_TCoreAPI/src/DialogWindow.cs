namespace TCoreAPI
{
    /// <summary>
    /// The program's message window (message txtBlock1, check box, OK/Cancel), the one 041 holds
    /// as TWFlashOrderStop.DialogWindow, which this project builds from 041's files.
    /// </summary>
    public class DialogWindow : TWFlashOrderStop.DialogWindow
    {
        public DialogWindow(bool autoClose = false) : base(autoClose) { }
    }
}
