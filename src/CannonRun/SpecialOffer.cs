/*
 * Picks which special offer to show, or NONE. Outside daily rewards, an offer needs
 * LastSpecialOffer to reach the player's MaxLostHeartsToSpecialOffer threshold and at least one
 * item to be within its cap. One of three slots is then drawn at random, falling back to helmet,
 * and a hearts or aims offer may turn into a doubling offer.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace CannonRun
{
public class SpecialOffer
{
	private static ObscuredInt m_maxNumHearts = 10;
	private static ObscuredInt m_maxNumAims = 6;
	private static ObscuredInt m_maxNumHelmets = 5;

	public enum OfferType
	{
		NONE = -1,
		DOUBLE_HEARTS = 0,
		DOUBLE_AIMS,
		FIVE_HEARTS,
		FIVE_AIMS,
		HELMET
	}

	public static OfferType GetSpecialOffer(bool _dailyReward = false)
	{
		Player player = Singleton<Game>.Instance.Player;

		// LastSpecialOffer only used when it's not a daily reward
		if ((int)player.PersistentData.LastSpecialOffer < (int)player.MaxLostHeartsToSpecialOffer && !_dailyReward)
			return OfferType.NONE;

		float probAims = CalculateAimProbability(player);
		float probHearts = CalculateHeartProbability(player);
		float probHelmets = CalculateHelmetProbability(player);

		// check if any kind of special offer is available
		if (probAims + probHearts + probHelmets <= 0f && !_dailyReward)
			return OfferType.NONE;

		// pick one of the offers
		OfferType offer;

		// The integer Random.Range gives 0, 1 or 2. Index 2, or a slot whose item is over its cap,
		// falls through to HELMET, e.g. 7 aims with index 0 gives HELMET.
		int index = Random.Range(0, 3);

		if (probAims > 0f && index == 0)
			offer = OfferType.FIVE_AIMS;
		else if (probHearts > 0f && index == 1)
			offer = OfferType.FIVE_HEARTS;
		else
			offer = OfferType.HELMET; // helmet's chance is adjusted to 1.0 - probHearts - probAims

		// double current player's hearts
		if (offer == OfferType.FIVE_HEARTS)
		{
			// With 4 to 9 hearts there is roughly a one-in-three chance the offer becomes doubling
			// instead.
			if ((int)player.PersistentData.Hearts > 3 && (int)player.PersistentData.Hearts < 10)
			{
				if (Random.Range(0f, 1f) < 0.33)
				{
					offer = OfferType.DOUBLE_HEARTS;
				}
			}
		}
		else if (offer == OfferType.FIVE_AIMS)
		{
			if ((int)player.PersistentData.AimHelper > 3 && (int)player.PersistentData.AimHelper < 10)
			{
				if (Random.Range(0f, 1f) < 0.33)
				{
					offer = OfferType.DOUBLE_AIMS;
				}
			}
		}
		return offer;
	}

	static float CalculateAimProbability(Player _player)
	{
		// The comparison is strictly greater, so sitting exactly at the cap still allows offers: 6
		// aims gives 0.33, 7 gives 0.
		if ((int)_player.PersistentData.AimHelper > (int)m_maxNumAims)
			return 0.0f;

		return 0.33f;
	}

	static float CalculateHeartProbability(Player _player)
	{
		if ((int)_player.PersistentData.Hearts > (int)m_maxNumHearts)
			return 0.0f;

		return 0.33f;
	}

	static float CalculateHelmetProbability(Player _player)
	{
		if ((int)_player.PersistentData.Helmets > (int)m_maxNumHelmets)
			return 0.0f;

		return 0.33f;
	}
}
}
