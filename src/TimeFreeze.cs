/*
 * Releasing P toggles game time between frozen and the time scale saved when it was first frozen.
 */
using UnityEngine;

public class TimeFreeze : MonoBehaviour
{
	void Update()
	{
		if (Input.GetKeyUp("p"))
		{
			if (!m_paused)
			{
				m_oldTimeScale = Time.timeScale;
				m_paused = !m_paused;
			}

			// m_paused is set only once, so the time scale saved at the first freeze is restored
			// on every unfreeze.
			Time.timeScale = (Time.timeScale > 0) ? 0 : m_oldTimeScale;
		}
	}

	private float m_oldTimeScale;
	private bool m_paused;
}
