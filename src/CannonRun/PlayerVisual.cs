/*
 * Drives the player character's look. Animator triggers switch between shoot, load, idle and fall.
 * A face texture offset sets the expression, and a coroutine chain makes the character blink.
 * Other methods run beat pulses and a death effect with a fading paint splat. ChangePlayerMesh
 * swaps mesh and materials by player type, using the selected jelly and color tables from
 * GraphicsManager. Awake caches the animator and face material that the other methods rely on.
 * m_isHappy gates the blink chain: Start and StartLoad begin it, and StartShoot ends it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

namespace CannonRun
{
public class PlayerVisual : MonoBehaviour
{
	public GameObject PlayerAsset;
	public GameObject DieFX;
	public TrailRenderer TrailRenderer;
	public GameObject PaintSplat;

	public SkinnedMeshRenderer MeshRenderer;
	public GameObject ChangePlayerFX;
	public TrajectoryVisual Trajectory;

	private Animator m_animator;
	private Material m_material;

	private bool m_isFalling;
	private bool m_isHappy;
	private bool m_isblinking;
	private bool m_isDead;

	private Color m_paintSplatColor = new Color(255f, 0, 255f);

	private Tweener m_bpmTweener;
	private Tweener m_splatFade;
	// -------------------------------------------
	/* Sets new materials and changes character mesh
	 */
	public void ChangePlayerMesh(Player.PlayerType _playerType)
	{
		Player player = Singleton<Game>.Instance.Player;

		int jellyColor = (int)player.PersistentData.SelectedColor;
		int selectedJelly = (int)player.PersistentData.SelectedJelly;

		// The materials array read here only takes effect when assigned back to the renderer after
		// the switch.
		Material[] mat = MeshRenderer.materials;
		Color rimColor = Singleton<GraphicsManager>.Instance.FresnelColors[jellyColor];
		float fresnelValue = Singleton<GraphicsManager>.Instance.FresnelValues[selectedJelly];
		Color jellyColorValue = Singleton<GraphicsManager>.Instance.JellyColors[jellyColor];

		switch (_playerType)
		{
		case Player.PlayerType.NORMAL:
		{
			// NORMAL uses the selected jelly's mesh and puts the same material in both slots.
			// Setting rim alpha from the jelly's fresnel value and the main color on slot 0
			// therefore colors both slots.
			MeshRenderer.sharedMesh = Singleton<GraphicsManager>.Instance.PlayerCharacters[selectedJelly];
			mat[0] = Singleton<GraphicsManager>.Instance.PlayerMaterials[0];
			rimColor.a = fresnelValue;
			mat[0].SetColor("_RimColor", rimColor);
			mat[1] = Singleton<GraphicsManager>.Instance.PlayerMaterials[0];
			mat[0].SetColor("_Color", jellyColorValue);
			break;
		}
		case Player.PlayerType.HELMET:
		{
			// HELMET always uses the last mesh in PlayerCharacters, so the helmet mesh must be the
			// final entry; only the second material slot is tinted.
			MeshRenderer.sharedMesh = Singleton<GraphicsManager>.Instance.PlayerCharacters[Singleton<GraphicsManager>.Instance.PlayerCharacters.Length - 1];
			mat[0] = Singleton<GraphicsManager>.Instance.PlayerMaterials[1];
			mat[1] = Singleton<GraphicsManager>.Instance.PlayerMaterials[2]; // green
			mat[1].SetColor("_Color", jellyColorValue);
			break;
		}
		}

		MeshRenderer.materials = mat;

		TrailRenderer.material.SetColor("_Color", jellyColorValue);

		// show particle fx for visual feedback to player
		ChangePlayerFX.SetActive(true);
		// The change effect is tinted with the new jelly color, matching the trail and trajectory.
		ChangePlayerFX.GetComponent<ParticleSystem>().startColor = jellyColorValue;

		Trajectory.ChangeColor(jellyColorValue);
	}

	public void StartShoot()
	{
		m_isHappy = false;
		m_animator.SetTrigger("Shoot");
		// Stops the running Blinking chain, so a following StartLoad starts the only one.
		StopAllCoroutines();

		TrailRenderer.enabled = true;	
	}

	public void StartLoad()
	{
		// StartDie hid the character asset, so loading after a death shows it again.
		if (m_isDead)
		{
			PlayerAsset.SetActive(true);
			m_isDead = false;
		}

		m_isFalling = false;
		m_animator.SetTrigger("Load");
		m_isHappy = true;

		// m_isHappy is set true first, because Blinking exits at once when it is false.
		StartCoroutine(Blinking());

		TrailRenderer.enabled = false;		
	}

	public void StartIdle()
	{
		m_animator.SetTrigger("Idle");

		m_isFalling = false;
		m_isHappy = false;
	}

	public void StartFall()
	{
		if (m_isDead)
			return;

		// This guard keeps the fall animation and sound from retriggering on every call while
		// already falling.
		if (m_isFalling)
			return;

		m_isFalling = true;
		m_animator.SetTrigger("Fall");
		ChangeFace("Surprised");

		MasterAudio.PlaySoundAndForget("falling");
	}

	public void TriggerBeatPulse()
	{
		transform.localScale = Vector3.one;

		// The pulse loops through OnComplete into RestartTriggerBeat until ResetBeatPulse kills
		// it; it ignores Time.timeScale.
		m_bpmTweener = transform
			.DOPunchScale(Vector3.one * 0.5f, 0.2f, 0, 1.0f)
			.SetDelay(Singleton<GarneRa.AudioSystem>.Instance.GetTimeToNextBeat())
			.SetRecyclable(true)
			.OnComplete(RestartTriggerBeat)
			.SetUpdate(UpdateType.Normal, true);
	}

	public void TriggerSingleBeatPulse()
	{
		// This one-off pulse is not stored in m_bpmTweener; when it completes, ResetBeatPulse also
		// stops any looping pulse.
		transform
			.DOPunchScale(Vector3.one * 0.5f, 0.3f, 0, 1.0f)
			.SetDelay(Singleton<GarneRa.AudioSystem>.Instance.GetTimeToNextBeat())
			.SetRecyclable(true)
			.SetUpdate(UpdateType.Normal, true)
			.OnComplete(ResetBeatPulse);
	}

	public void ResetBeatPulse()
	{
		transform.localScale = Vector3.one;

		if (m_bpmTweener == null)
			return;

		// Kill(false) skips OnComplete, so RestartTriggerBeat is not called and the loop stops.
		m_bpmTweener.Kill(false);
		m_bpmTweener = null;
	}

	void RestartTriggerBeat()
	{
		transform.localScale = Vector3.one;
		TriggerBeatPulse();
	}

	void Awake()
	{
		// assign animator
		m_animator = PlayerAsset.GetComponent<Animator>();
		// The face offset is set on the shared material, so every renderer using that material
		// changes face with it.
		m_material = PlayerAsset.GetComponent<Renderer>().sharedMaterial;
	}

	void Start()
	{
		m_isFalling = false;
		m_isHappy = true;
		m_isblinking = false;

		DieFX.SetActive(false);
		ChangePlayerFX.SetActive(false);

		TrailRenderer.enabled = true;

		StartCoroutine(Blinking());

		PaintSplat.SetActive(false);
	}

	// -------------------------------------------
	/* face names are mapped to texture offsets of the face sprite sheet
	 */
	void ChangeFace(string _face)
	{			
		Vector2 facePos = Vector2.zero;
		// Unknown face names keep offset zero, which is the same as Happy.
		switch (_face)
		{
		case "Surprised":
			facePos = new Vector2(0.3f, 0.0f);
			break;
		case "Happy":
			facePos = new Vector2(0.0f, 0.0f);
			break;
		case "Blink":
			facePos = new Vector2(0.0f, -0.305f);
			break;
		}

		m_material.SetTextureOffset("_MainTex", facePos);
	}

	public void StartDie()
	{
		// swap model
		DieFX.SetActive(true);

		Color playerColor = Singleton<GraphicsManager>.Instance.JellyColors[(int)Singleton<Game>.Instance.Player.PersistentData.SelectedColor];
		ParticleSystem particle = DieFX.GetComponent<ParticleSystem>();
		particle.startColor = playerColor;
		particle.Play();

		PlayerAsset.SetActive(false);

		m_isDead = true;

		TrailRenderer.enabled = false;

		Projector projector = PaintSplat.GetComponent<Projector>();		

		// Kill(true) completes the previous fade, whose OnComplete hides the old splat before it
		// is reused below.
		if (m_splatFade != null)
			m_splatFade.Kill(true);

		// set splat color
		projector.material.color = playerColor;

		PaintSplat.SetActive(true);
		// The splat is placed at the parent's position with a random roll about the forward axis.
		PaintSplat.transform.position = transform.parent.transform.position;
		PaintSplat.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0,360), Vector3.forward);

		// delete paint splat after some time
		m_splatFade = projector.material.DOColor(Color.black, 2.0f)
			.SetDelay(0.15f)
			.OnComplete(() => { PaintSplat.SetActive(false); } );
	}

	// -------------------------------------------
	/* face switching is handled by coroutine
	 */
	IEnumerator Blinking()
	{
		// Each step starts the next coroutine instead of looping, so the chain ends when m_isHappy
		// is false or when StopAllCoroutines runs.
		if (!m_isHappy)
			yield break;

		if (!m_isblinking)
		{
			ChangeFace("Blink");
			m_isblinking = true;
			// Eyes stay closed 0.15 to 0.25 s, then stay open 0.75 to 2 s before the next blink.
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.15f, 0.25f));
			StartCoroutine(Blinking());
		}
		else
		{
			ChangeFace("Happy");
			m_isblinking = false;
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.75f, 2.0f));
			StartCoroutine(Blinking());
		}
	}
}
}
