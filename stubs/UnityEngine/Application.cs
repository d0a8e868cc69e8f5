// Stand-in for UnityEngine.Application, Debug, SystemInfo, QualitySettings and Handheld: the player's settings and console.
namespace UnityEngine
{
    using System;

    public static class Application
    {
        public static string persistentDataPath
        {
            get { return Engine.PersistentDataPath; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string bundleIdentifier
        {
            get { return Engine.BundleIdentifier; }
        }

        public static NetworkReachability internetReachability
        {
            get { return Engine.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        /// <summary>Prints the URL (there is no browser) and keeps it in Engine.OpenedUrls.</summary>
        public static void OpenURL(string _url)
        {
            Console.WriteLine("OpenURL: " + _url);
            Engine.OpenedUrls.Add(_url);
        }

        /// <summary>Sends OnApplicationQuit to the active behaviours, saves PlayerPrefs and ends the loop.</summary>
        public static void Quit()
        {
            Engine.Broadcast("OnApplicationQuit", null, false);
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        /// <summary>There is no screen to capture: prints where the picture would go.</summary>
        public static void CaptureScreenshot(string _path)
        {
            Console.WriteLine("CaptureScreenshot: " + _path);
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return Engine.IsDebugBuild; }
        }

        public static void Log(object _message)
        {
            Console.WriteLine(_message);
        }

        public static void LogWarning(object _message)
        {
            Console.WriteLine("Warning: " + _message);
        }

        public static void LogError(object _message)
        {
            Console.WriteLine("Error: " + _message);
        }

        public static void LogException(Exception _exception)
        {
            Console.WriteLine("Exception: " + _exception);
        }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        /// <summary>An identifier stable for this machine and user.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    public static class Handheld
    {
        /// <summary>There is no motor: prints and counts the vibration (Engine.Vibrations).</summary>
        public static void Vibrate()
        {
            Console.WriteLine("Vibrate");
            Engine.Vibrations++;
        }
    }
}
