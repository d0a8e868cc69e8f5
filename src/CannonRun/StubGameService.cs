/*
 * Implements IGameService with fixed answers: a set name and user name, and true for availability
 * and both store checks. Connection is a flag that SignIn sets and SignOut clears, and each change
 * is persisted through GameServiceManager.SaveStatus.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace CannonRun
{
    [UsedImplicitly]
    public class StubGameService : MonoBehaviour, IGameService
    {
        public bool IsConnectedToCloud { get; set; }
        public bool ConnectToGameServices { get; set; }

        public bool IsConnected()
        {
            return ConnectToGameServices;
        }

        public string GetName()
        {
            return "StubService";
        }

        public string GetUserName()
        {
            return "StubUserName";
        }

        public bool IsServiceAvailable()
        {
            return true;
        }

        public bool HasAppOriginalPackageName()
        {
            return true;
        }

        public bool IsInstalledFromOriginalStore()
        {
            return true;
        }

        public void SignIn(Action<bool> _signInCallback)
        {
            // The callback is told false, yet IsConnected returns true once this call has set the
            // flag.
            if (_signInCallback != null)
                _signInCallback(false);
            ConnectToGameServices = true;

            GameServiceManager.Instance.SaveStatus();
        }

        public void SignOut()
        {
            ConnectToGameServices = false;

            GameServiceManager.Instance.SaveStatus();
        }
    }
}
