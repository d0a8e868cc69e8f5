/*
 * Shows the hearts, aims and helmets granted by a campaign, adds them to the player's persistent
 * data and saves at once; closing hides every notification.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CannonRun
{
public class CampaignNotification : MonoBehaviour
{
	public TextMeshProUGUI HeartsAmount;
	public TextMeshProUGUI AimsAmount;
	public TextMeshProUGUI HelmetAmount;

    public void Init(int _hearts, int _aims, int _helmets)
	{ 
		Player player = Singleton<Game>.Instance.Player;

		HeartsAmount.text = "+" + _hearts;
		AimsAmount.text = "+" +_aims;
		HelmetAmount.text = "+" + _helmets;

		// Each call adds the amounts again and saves, so calling Init twice grants the reward
		// twice.
		player.PersistentData.Hearts += _hearts;
		player.PersistentData.AimHelper += _aims;
		player.PersistentData.Helmets += _helmets;

		player.Save();
	}

	public void OnClose()
	{
		Singleton<Game>.Instance.HideAllNotifications();
	}
}
}
