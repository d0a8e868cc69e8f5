using System;

namespace CannonRun
{
    /// <summary>
    /// Game service backend (sign-in and licence checks) used by GameServiceManager.
    /// </summary>
    public interface IGameService
    {
        /// <summary>
        /// The player's choice to connect, saved and loaded by GameServiceManager.
        /// </summary>
        bool ConnectToGameServices { get; set; }
        bool IsConnectedToCloud { get; }

        bool IsConnected();
        string GetName();
        bool HasAppOriginalPackageName();
        bool IsInstalledFromOriginalStore();
        void SignIn(Action<bool> _signInCallback);
        void SignOut();
    }
}
