/*
 * Places a banner on the climb ahead of the stored height record and steps it closer as the run
 * rises. Init loads the record, moves the banner off screen, and keeps the object active only when
 * the record is above the first milestone. Each frame, Update picks the nearest unlocked lead
 * distance that the top of the screen has reached. It re-initialises the visual and text only when
 * that choice changes.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace CannonRun
{
  public class RecordBanner : MonoBehaviour
  {
    /// <summary>
    /// The two arrays are paired by index: a lead distance in PREVIEW_METERS is used only once the
    /// record reaches the RECORD_PREVIEW value at the same index.
    /// </summary>
    private static readonly int[] PREVIEW_METERS = { 0, 25, 50, 100, 150, 200, 250, 500, 750 };
    private static readonly int[] RECORD_PREVIEW = { 5, 50, 100, 200, 300, 400, 500, 1000, 1500 };

    private const int RECORD_PREVIEW_0_M = 0;
    private const int RECORD_COUNT = 9;

    private const string PREVIEW_RECORD_TEXT = "Meters To New Record";
    private const string CURRENT_RECORD_TEXT = "Current Record Meters";

    private readonly Vector3 m_offscreenPos = new Vector3(0, -2000, 0);
    private readonly bool[] m_recordPreview = new bool[RECORD_COUNT];
    private Vector3 m_position;

    private ProCamera2D m_camera;
    private float m_currentRecord;
    private int m_previewIndex;
    public TextMeshPro Text;

    public BannerVisuals Visual;

    public void Init()
    {
      // -1 matches no index, so the first Update always places the banner.
      m_previewIndex = -1;

      transform.position = m_offscreenPos;
      Text.text = string.Empty;

      m_currentRecord = (int)Singleton<Game>.Instance.Player.PersistentData.MaxHeight;

      Player player = Singleton<Game>.Instance.Player;

      gameObject.SetActive ((int)player.PersistentData.MaxHeight > RECORD_PREVIEW[RECORD_PREVIEW_0_M]);

      for (int i = 0; i < RECORD_COUNT; i++)
      {
        m_recordPreview[i] = (int)player.PersistentData.MaxHeight >= RECORD_PREVIEW[i];
      }
    }

    private void Start()
    {
      m_camera = Camera.main.GetComponent<ProCamera2D>();
    }

    private void Update()
    {
      Vector2 screenSize = m_camera.ScreenSizeInWorldCoordinates;
      float height = Singleton<Game>.Instance.Player.MaxHeight;
      int previewIndex = 0;

      for (int i = 0; i < RECORD_COUNT; i++)
      {
        if (!m_recordPreview[i])
        {
          continue;
        }

        // Indexes run from the shortest lead upward, so the first hit is the closest milestone
        // already in view. For example, with record 400, height 310 and a half screen of 20, the
        // sum 330 first passes at 100 m, giving index 3. If nothing passes, index 0 puts the
        // record banner itself at the record.
        if (height + (screenSize.y * .5f) >= m_currentRecord - PREVIEW_METERS[i])
        {
          previewIndex = i;
          break;
        }
      }

      if (previewIndex == m_previewIndex)
      {
        return;
      }

      m_position.y = m_currentRecord - PREVIEW_METERS[previewIndex] + EndlessLevel.START_POS;
      transform.position = m_position;

      if (previewIndex > 0)
      {
        Visual.Init(BannerVisuals.TypeEnum.RECORD_PREVIEW);
        Text.text = string.Format(ScriptLocalization.Get(PREVIEW_RECORD_TEXT), PREVIEW_METERS[previewIndex]);
      }
      else
      {
        Visual.Init(BannerVisuals.TypeEnum.RECORD);
        Text.text = string.Format(ScriptLocalization.Get(CURRENT_RECORD_TEXT), (int)m_currentRecord);
      }

      m_previewIndex = previewIndex;
    }
  }
}
