/*
 * A thin singleton in front of the game-service backend. Awake attaches the Google Play component
 * and every other method forwards to it, so none of them may run before Awake. The only state this
 * class handles itself is the ConnectToGameServices flag, which SaveStatus and LoadStatus keep in
 * PlayerPrefs under CONNECT_GAME_SERVICE.
 */
using System;
using UnityEngine;

namespace CannonRun
{
	public class GameServiceManager : Singleton<GameServiceManager>
	{
		public const string CONNECT_GAME_SERVICE = "ConnectToGameServices";

		public Sprite GooglePlayIcon;
		public Sprite GameCenterIcon;
		public Sprite GameCircleIcon;

		private IGameService m_gameServiceInterface;

		private void Awake()
		{
			m_gameServiceInterface = gameObject.AddComponent<GooglePlayGameService>() as IGameService;
		}

		/// <summary>
		/// True once Awake has assigned the backend. It says nothing about whether the user is
		/// signed in.
		/// </summary>
		public bool IsInitalized()
		{
			return m_gameServiceInterface != null;
		}

		public bool HasAppOriginalPackageName()
		{
			return m_gameServiceInterface.HasAppOriginalPackageName();
		}

		public bool IsInstalledFromOriginalStore()
		{
			return m_gameServiceInterface.IsInstalledFromOriginalStore();
		}

		public void SaveStatus()
		{
			PlayerPrefs.SetInt(CONNECT_GAME_SERVICE, m_gameServiceInterface.ConnectToGameServices ? 1 : 0);
			PlayerPrefs.Save();
		}

		public void LoadStatus()
		{
			// GetInt returns 0 for a missing key, so on a first launch the flag loads as false.
			m_gameServiceInterface.ConnectToGameServices = PlayerPrefs.GetInt(CONNECT_GAME_SERVICE) > 0;
		}

		public bool IsConnected()
		{
			return m_gameServiceInterface.IsConnected();
		}

		public bool ConnectToGameServices()
		{
			return m_gameServiceInterface.ConnectToGameServices;
		}

		public bool IsConnectedToCloud()
		{
			return m_gameServiceInterface.IsConnectedToCloud;
		}

		#region authentication

		public void SignIn(Action<bool> _action)
		{
			m_gameServiceInterface.SignIn(_action);
		}

		public void SignOut()
		{
			m_gameServiceInterface.SignOut();
		}
		#endregion

		public string GetName()
		{
			return m_gameServiceInterface.GetName();
		}

		/// <summary>
		/// Always returns the Google Play icon. The other two sprites are not read here.
		/// </summary>
		public Sprite GetIconSprite()
		{
			return GooglePlayIcon;
		}

		public void ShowMessage(string _message, string _title = "Error")
		{
			MNAndroidNative.showMessage(_title, _message, MNAndroidDialogTheme.ThemeTraditional);
		}
	}

}
