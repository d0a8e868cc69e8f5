// Stand-in for Android Native (MNAndroidNative): the native message dialog, printed to the console.
using System;

public enum MNAndroidDialogTheme
{
    ThemeTraditional
}

public static class MNAndroidNative
{
    public static void showMessage(string _title, string _message, MNAndroidDialogTheme _theme)
    {
        Console.WriteLine("[dialog " + _theme + "] " + _title + ": " + _message);
    }
}
