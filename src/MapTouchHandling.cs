/*
 * Scrolls Camera.main along x from touch input. Drags move it directly, a release leaves a
 * velocity that decays each frame, and past a soft limit the camera tweens back, with the hard
 * limits as a clamp. UpdateCamera runs every frame, but touches are read only while UI
 * interactions are enabled, and any press kills the spring-back tween.
 */
using UnityEngine;
using DG.Tweening;

public class MapTouchHandling : MonoBehaviour
{
	public const int ZoneZone = 0;
    
    private const float ScrollReferenceZ = 17.4f;
    
    private const float ShortPressDuration = 0.5f; // sec

	public TouchController Ctrl;
	
	public Vector3 LeftLimit;
	public Vector3 RightLimit;
	public Vector3 LeftHardLimit;
    public Vector3 RightHardLimit;

    public float Drag = 0.1f;
    public float SpringConstant = 20f;
    private float m_pressTime = float.NegativeInfinity;
    private float m_releaseTime = float.PositiveInfinity;
    private Tween m_cameraTween;
    private Vector2 m_scrollVelocity;

	public bool HasMoved { get; private set; }
	/// <summary>
	/// True only within 0.1 s after a release that ended a press of at most 0.5 s. A press at 10.0,
	/// a release at 10.3 and a read at 10.35 give true. Before any touch the infinite defaults make
	/// the press length infinite, so it is false.
	/// </summary>
	public bool IsShortPress {
		get {
			bool isShortPress = false;
			if (Time.time - m_releaseTime <= 0.1f)
			{
				if (m_releaseTime - m_pressTime <= ShortPressDuration)
				{
					isShortPress = true;
				}
			}
			return isShortPress;
		}
	}
	
	private void OnJustUniReleased(TouchZone zoneZone)
	{
		Vector2 vel = zoneZone.GetReleasedUniDragVel();
		m_scrollVelocity = Camera.main.UnitsPerPixel(ScrollReferenceZ) * vel;
	}
	
	private void OnUniDrag(Vector2 zoneUniDragDelta) 
	{
        m_scrollVelocity = Vector2.zero;
        Vector3 moveInUnits = Camera.main.UnitsPerPixel(ScrollReferenceZ) * zoneUniDragDelta;
        // The camera moves opposite the finger by three times the scaled distance and is then
        // clamped to the hard limits.
        Camera.main.transform.position -= new Vector3(moveInUnits.x * 3, 0, 0);

        if (Camera.main.transform.position.x < LeftHardLimit.x)
        {
            Camera.main.transform.position = new Vector3(LeftHardLimit.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        }
        if (Camera.main.transform.position.x > RightHardLimit.x)
        {
            Camera.main.transform.position = new Vector3(RightHardLimit.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        }

    }
	
	private void OnUniTouch()
	{
        if (m_cameraTween != null)
		{
			m_cameraTween.Kill();
		}
	}

	private void Update()
	{
		UpdateCamera();
        if (Ctrl != null && UIManager.Instance.IsUIInteractionsEnabled)
		{
			UpdateTouch();
		}
	}

    private void UpdateCamera()
    {
        float posX = Camera.main.transform.position.x;
        // The camera springs back once past a soft limit, while no tween plays and the fling is
        // not still carrying it outward faster than 4. Reaching a hard limit starts the tween
        // regardless.
        if (((posX < LeftLimit.x && (m_cameraTween == null || !m_cameraTween.IsPlaying()) && m_scrollVelocity.x <= 4) || posX <= LeftHardLimit.x))
        {
            m_cameraTween = Camera.main.transform.DOMoveX(LeftLimit.x, 0.8f).OnComplete(() =>
            {
                m_scrollVelocity = Vector2.zero;
            });
        }
        else if ((posX >= RightLimit.x && (m_cameraTween == null || !m_cameraTween.IsPlaying()) && m_scrollVelocity.x >= -4) || posX >= RightHardLimit.x)
        {
            m_cameraTween = Camera.main.transform.DOMoveX(RightLimit.x, 0.8f).OnComplete(() =>
            {
                m_scrollVelocity = Vector2.zero;
            });
        }

        //This is required to cancel the inertia after it is over
        if (m_cameraTween == null || !m_cameraTween.IsPlaying())
        {
            // Inertia runs only while no spring tween plays. With Drag 0.1, the velocity loses a
            // tenth each frame: 10 becomes 9, then 8.1.
            m_scrollVelocity -= Drag * m_scrollVelocity;
            Camera.main.transform.position -= new Vector3(m_scrollVelocity.x * Time.smoothDeltaTime, 0, 0);
        }
    }

	private void OnDisable()
	{
        if (m_cameraTween != null)
		{
			m_cameraTween.Kill();
		}
	}
    
	private void UpdateTouch()
	{
		TouchZone ctrlZone = Ctrl.GetZone(ZoneZone);
		// A new press cancels inertia and records the time that IsShortPress measures from.
		if (ctrlZone.JustUniPressed())
		{
			m_scrollVelocity = Vector2.zero;
		    m_pressTime = Time.time;
		}

		if (ctrlZone.UniPressed())
		{
			OnUniTouch();
			if (ctrlZone.UniDragged())
			{
				HasMoved = true;
				Vector2 uniDragDelta = ctrlZone.GetUniDragDelta(TouchCoordSys.Raw);
				OnUniDrag(uniDragDelta);
			}
		}
		if (ctrlZone.JustUniReleased())
		{
			OnJustUniReleased(ctrlZone);
		    m_releaseTime = Time.time;
			HasMoved = false;
		}
	}
}
