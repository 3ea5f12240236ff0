// Stands in for the UniFileBrowser asset (a Unity file dialog); not the real thing, it draws nothing.
// Opening a window keeps the callback; Answer(path) calls it and closes the window.
using System;

public class UniFileBrowser
{
    public static UniFileBrowser use = new UniFileBrowser();

    Action<string> _callback;

    public void OpenFileWindow(Action<string> callback) => _callback = callback;
    public void SaveFileWindow(Action<string> callback) => _callback = callback;
    public bool FileWindowOpen() => _callback != null;

    public void Answer(string path)
    {
        Action<string> callback = _callback;
        _callback = null;
        callback(path);
    }
}
