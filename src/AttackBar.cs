/*
 * A timing bar for the steal minigame. A looping tween sweeps XPos between 0 and 1, which drives
 * the fill shader cutoff and the frame glow; pressing the button stops the sweep and maps XPos to
 * a configured slot's damage. Awake caches the child renderers and precomputes the slot total and
 * sweep speed. Init resets the strike icons and starts the sweep, Show and ShowBar animate the
 * pieces in, and ShowButton or Resume re-enables input. Stop spends one strike and plays a
 * sequence of shakes and dark flickers scaled by SlotValue. It then tweens XPos back to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class AttackBar : MonoBehaviour{

    [SerializeField]
    Texture2D m_fillTexture;

    [SerializeField]
    Texture2D m_fillDarkTexture;

    [SerializeField]
    Sprite m_buttonSprite;

    [SerializeField]
    Sprite m_buttonDarkSprite;

    /// <summary>
    /// Position shake applied to both the world and UI cameras in Stop, with duration and strength
    /// scaled by the hit's multiplier.
    /// </summary>
    public float shakeDelay = 0.2f;
    public float shakeDuration = 0.8f;
    public float shakeX;
    public float shakeY = 0.5f;
    public int shakeVibration = 50;
    public float shakeRandomness = 30f;

    /// <summary>
    /// Rotation shake, applied only to the world camera in Stop.
    /// </summary>
    public float shakeRotationDelay = 0.2f;
    public float shakeRotationDuration = 1f;
    public float shakeRotationX;
    public float shakeRotationY = 3;
    public float shakeRotationZ;
    public int shakeRotationVibration = 25;
    public float shakeRotationRandomness = 10f;

    /// <summary>
    /// Shake applied to the bar itself in Stop.
    /// </summary>
    public float shakeBarDelay = 0.2f;
    public float shakeBarDuration = 0.8f;
    public float shakeBarX;
    public float shakeBarY = 1;
    public int shakeBarVibration = 40;
    public float shakeBarRandomness = 30f;

    GameObject bar;
    Renderer fillMask;
    SpriteRenderer fill;
    SpriteRenderer barBack;
    SpriteRenderer barFrame;
    SpriteRenderer barFrameLight;
    List<SpriteRenderer> lightningIcons = new List<SpriteRenderer>();
    /// <summary>
    /// Index of the next strike icon to turn off, counting down from 2; -1 means all three are
    /// spent.
    /// </summary>
    int lightningIndex;
    GameObject button;
    RouletteUIButton buttonItem;
    SpriteRenderer buttonSpriteBack;
    Image buttonImage;
    SpriteRenderer buttonSpriteFront;
    SpriteRenderer beam;
    SpriteRenderer cloudsTop;
    SpriteRenderer cloudsBottomBack;
    SpriteRenderer cloudsBottomFrontLeft;
    SpriteRenderer cloudsBottomFrontRight;
    /// <summary>
    /// Renderers whose sprites swap to and from "_dark" atlas variants during the flicker in Stop,
    /// so their sprite names must match atlas keys.
    /// </summary>
    SpriteRenderer[] darkSprites;

    /// <summary>
    /// Gates OnButtonDown so one press gives one Stop; it is set only by ShowButton's completion or
    /// by Resume.
    /// </summary>
    bool buttonEnabled;
    /// <summary>
    /// Resting positions captured in Awake, so the slide-in animations can start offset from them
    /// and return exactly.
    /// </summary>
    Vector3 buttonTargetPos;
    Vector3 barTargetPos;
    float lightningIconTargetPosY;
    Vector3 cloudsBottomFrontLeftTargetPos;
    Vector3 cloudsBottomFrontRightTargetPos;
    
    /// <summary>
    /// Sweeps per second; each leg of the yoyo tween lasts 1/velocity seconds.
    /// </summary>
    float velocity;
    float totalSlotLength = 0;

    /// <summary>
    /// Sweep position in 0..1, written by the tweens and read by UpdatePosition and Stop.
    /// </summary>
    public float XPos{ get; set; }

    public int SlotValue{ get; set; }

    /// <summary>
    /// Damage thresholds: SlotValue of 9 or more is strong, 5 or more is medium, and anything lower
    /// is weak. They pick the flicker count and the shake multiplier.
    /// </summary>
    public const int SlotValueStrong = 9;
    public const int SlotValueMedium = 5;

    DG.Tweening.Tweener posTweener;

    public AnimationCurve curve;
    /// <summary>
    /// Atlas sprites keyed by name; Add throws if two sprites share a name.
    /// </summary>
    Dictionary<string, Sprite> stealAtlas = new Dictionary<string, Sprite>();

    private void Awake()
    {
        stealAtlas.Clear();
        foreach(var sprite in AssetUtils.GetSpritesFromAtlas("Steal/StealAtlas")){
            stealAtlas.Add(sprite.name, sprite);
        }
        bar = transform.Find("Bar").gameObject;
        fill = transform.Find("Bar/Fill").GetComponent<SpriteRenderer>();
        fillMask = fill.GetComponent<Renderer>();
        barBack = transform.Find("Bar/Back").GetComponent<SpriteRenderer>();
        barFrame = transform.Find("Bar/Frame").GetComponent<SpriteRenderer>();
        barFrameLight = transform.Find("Bar/FrameLight").GetComponent<SpriteRenderer>();
        
        button = transform.Find("Button").gameObject;
        buttonItem = button.transform.Find("ButtonCanvas/Button").GetComponent<RouletteUIButton>();
        buttonItem.OnMouseDownEvent += OnButtonDown;
        buttonSpriteBack = transform.Find("Button/ButtonBack").GetComponent<SpriteRenderer>();
        buttonImage = transform.Find("Button/ButtonCanvas/Button").GetComponent<Image>();
        buttonSpriteFront = transform.Find("Button/ButtonFront").GetComponent<SpriteRenderer>();
        
        beam = transform.Find("Beam").GetComponent<SpriteRenderer>();
        cloudsTop = transform.Find("CloudsTop").GetComponent<SpriteRenderer>();
        cloudsBottomBack = transform.Find("CloudsBottomBack").GetComponent<SpriteRenderer>();
        cloudsBottomFrontLeft = transform.Find("CloudsBottomFrontLeft").GetComponent<SpriteRenderer>();
        cloudsBottomFrontRight = transform.Find("CloudsBottomFrontRight").GetComponent<SpriteRenderer>();

        lightningIcons.Add(transform.Find("Strikes/Strike1").GetComponent<SpriteRenderer>());
        lightningIcons.Add(transform.Find("Strikes/Strike2").GetComponent<SpriteRenderer>());
        lightningIcons.Add(transform.Find("Strikes/Strike3").GetComponent<SpriteRenderer>());
        Transform strikesTr = transform.Find("Strikes");
        // Places the strikes 1.97 units right of the UI camera's left edge; for example, 1080 px
        // at 100 pixels per unit gives -5.4 + 1.97 = -3.43.
        strikesTr.localPosition = new Vector3( -0.5f * GameManager.Instance.uiCamera.pixelWidth / GameManager.Instance.UIPixelsPerUnit() + 1.97f, strikesTr.localPosition.y, strikesTr.localPosition.z);

        darkSprites = new SpriteRenderer[]{
            barBack,
            barFrame,
            buttonSpriteBack,
            buttonSpriteFront,
            cloudsTop,
            cloudsBottomBack,
            cloudsBottomFrontLeft,
            cloudsBottomFrontRight
        };

        // Sum of all slot lengths, used by Stop to turn cumulative lengths into 0..1 thresholds.
        totalSlotLength = 0;
        foreach(var slot in GameConfig.Instance.attackBarConfig.slots)
            totalSlotLength += slot.length;

        // Speeds up by 0.05 per completed steal from 0.7, capped at 1; 3 steals give 0.85 and 6 or
        // more give the full configured velocity.
        float velocityFactor = Mathf.Min(1, 0.7f + UserState.CurrentPlayer.stealsCompleted * 0.05f);
        velocity = velocityFactor*GameConfig.Instance.attackBarConfig.velocity;

        buttonTargetPos = button.transform.localPosition;
        barTargetPos = bar.transform.localPosition;
        cloudsBottomFrontLeftTargetPos = cloudsBottomFrontLeft.transform.localPosition;
        cloudsBottomFrontRightTargetPos = cloudsBottomFrontRight.transform.localPosition;
        lightningIconTargetPosY = lightningIcons[0].transform.localPosition.y; 
    }

    /// <summary>
    /// Resets a bar for a new round: hides every piece, restores all three strikes to "StrikeOn",
    /// undoes the button press offset and starts the sweep.
    /// </summary>
    public void Init(){
        bar.SetActive(false);
        button.SetActive(false);
        beam.gameObject.SetActive(false);
        cloudsBottomBack.gameObject.SetActive(false);
        cloudsBottomFrontLeft.gameObject.SetActive(false);
        cloudsBottomFrontRight.gameObject.SetActive(false);
        foreach(var icon in lightningIcons){
            icon.gameObject.SetActive(false);
        }
        lightningIndex = 2;
        foreach(var lightning in lightningIcons){
            lightning.sprite = stealAtlas["StrikeOn"];
        }
        buttonImage.transform.localPosition = Vector3.zero;

        StartBar();
        // Jumps the fresh sweep to a random elapsed time between 0 and 1 second and keeps it
        // playing, so the bar does not start at the same point each round.
        posTweener.Goto(UnityEngine.Random.value, true);
    }

    /// <summary>
    /// With resume set, the beam and clouds appear at full colour and in place, and the bar slides
    /// in after 0.5 s only if attacks remain. Without it, they fade and slide in over 1 s and the
    /// bar is shown at once.
    /// </summary>
    public void Show(bool resume){
        beam.gameObject.SetActive(true);
        cloudsBottomBack.gameObject.SetActive(true);
        cloudsBottomFrontLeft.gameObject.SetActive(true);
        cloudsBottomFrontRight.gameObject.SetActive(true);

        if(resume){
            beam.color = Color.white;
            cloudsBottomBack.color = Color.white;
            cloudsBottomFrontLeft.transform.localPosition = cloudsBottomFrontLeftTargetPos;
            cloudsBottomFrontRight.transform.localPosition = cloudsBottomFrontRightTargetPos;
            if(GameManager.Instance.steal.AttacksMade != GameManager.Instance.steal.numberOfAttacks){
                Utils.DelayedCall(transform, 0.5f, ()=>{
                    ShowBar(resume);
                });
            }
        }else{
            beam.color = new Color(1,1,1,0);
            beam.DOColor(Color.white, 1);
            cloudsBottomBack.color = new Color(1,1,1,0);
            cloudsBottomBack.DOColor(Color.white, 1);
            // Clouds start 10 units off to each side and ease back to their captured positions.
            cloudsBottomFrontLeft.transform.localPosition = cloudsBottomFrontLeftTargetPos + 10 * Vector3.left;
            cloudsBottomFrontLeft.transform.DOLocalMove(cloudsBottomFrontLeftTargetPos, 1).SetEase(Ease.OutSine);
            cloudsBottomFrontRight.transform.localPosition = cloudsBottomFrontRightTargetPos + 10 * Vector3.right;
            cloudsBottomFrontRight.transform.DOLocalMove(cloudsBottomFrontRightTargetPos, 1).SetEase(Ease.OutSine);
            ShowBar(resume);
        }
    }

    /// <summary>
    /// Slides the bar up from 10 units below its resting spot. The button is parked below as well
    /// and slides in only when resuming or once the steal tutorial step is done; otherwise it waits
    /// for an outside call to ShowButton.
    /// </summary>
    private void ShowBar(bool resume){
        bar.SetActive(true);
        bar.transform.localPosition = barTargetPos + 10 * Vector3.down;
        bar.transform.DOLocalMove(barTargetPos, 0.7f).SetEase(Ease.OutBack, 1);

        button.SetActive(true);
        button.transform.localPosition = buttonTargetPos + 10 * Vector3.down;
        if(resume || Singleton<TutorialManager>.Instance.IsTutorialStepCompleted(TutorialStep.Steal)){
            Utils.DelayedCall(transform, 0.3f, ShowButton);
        }

        // Marks strikes already used, starting from the last icon; for example, with AttacksMade
        // at 2, icons 2 and 1 turn off and lightningIndex ends at 0. This relies on Init having
        // reset lightningIndex to 2.
        for(int i = 0; i < GameManager.Instance.steal.AttacksMade; i++){
            lightningIcons[lightningIndex].sprite = stealAtlas["StrikeOff"];
            lightningIndex--;
        }
        for(int i = 0; i < lightningIcons.Count; i++){
            var icon = lightningIcons[i];
            icon.gameObject.SetActive(true);
            icon.transform.localPosition = new Vector3(icon.transform.localPosition.x, lightningIconTargetPosY - 10, icon.transform.localPosition.z);
            // Icons rise in turn, each starting 0.1 s after the previous, following a 0.5 s delay.
            icon.transform.DOLocalMoveY(lightningIconTargetPosY, 0.7f).SetEase(Ease.OutBack, 1).SetDelay(0.5f + i*0.1f);
        }
        
    }

    public void ShowButton(){
        button.transform.DOLocalMove(buttonTargetPos, 0.7f).SetEase(Ease.OutBack, 1).OnComplete(()=>{
            buttonEnabled = true;
        });
    }

    public void Resume(){
        buttonEnabled = true;
        buttonImage.transform.localPosition = Vector3.zero;
        StartBar();
    }

    /// <summary>
    /// Kills a running sweep first so two tweens never write XPos at once. The new tween runs
    /// linearly from the current XPos to 1 and back, looping forever.
    /// </summary>
    void StartBar(){
        if(posTweener != null && posTweener.IsPlaying()) posTweener.Kill();
        posTweener = DOTween.To(()=> XPos, x=> XPos = x, 1, 1/velocity).SetEase(Ease.Linear).SetLoops(-1,LoopType.Yoyo).OnUpdate(UpdatePosition);
    }

    private void UpdatePosition(){
        // The cutoff falls as XPos rises: XPos 0 gives 0.27, 1 gives 0.035 and 0.5 gives 0.1525.
        // The frame light's alpha equals XPos.
        fillMask.material.SetFloat("_Cutoff", Mathf.Lerp(0.035f, 0.27f, 1-XPos));
        barFrameLight.color = new Color(1,1,1, XPos);
    }

    void OnButtonDown(){
        if(buttonEnabled){
            buttonEnabled = false;
            // Visual press offset, undone by Init and Resume.
            buttonImage.transform.localPosition += 0.2f * Vector3.down;
            Stop();
        }
    }

    public void Stop(){
        float currentSlotLength = 0;
        int slotConfigIndex = 0;
        // Walks the slots from last to first, adding up lengths until the running share exceeds
        // XPos, so the last slot covers the lowest XPos values. For example, lengths [2,3,5] give
        // slot 2 below 0.5, slot 1 below 0.8 and slot 0 below 1.0. If no slot matches, SlotValue
        // keeps its previous value.
        for(int i = GameConfig.Instance.attackBarConfig.slots.Count-1; i >=0; i--){
            var slot = GameConfig.Instance.attackBarConfig.slots[i];
            currentSlotLength += slot.length;
            if(XPos < currentSlotLength/totalSlotLength ){
                SlotValue = slot.damage;
                break;
            }
            slotConfigIndex++;
        }

        // Spends one strike if any remain.
        if(lightningIndex >= 0){
            lightningIcons[lightningIndex].sprite = stealAtlas["StrikeOff"];
            lightningIndex--;
        }

        // Number of dark/light flicker cycles: 7 for strong, 4 for medium and none for weak.
        int iterations = SlotValue >= SlotValueStrong ? 7 : (SlotValue >= SlotValueMedium ? 4 : 0);

        // Freezes the sweep so XPos keeps the stopped value for the whole sequence.
        posTweener.Kill();
        // Targeted at this bar so OnDisable's DOTween.Kill(this) also stops the sequence.
        Sequence posSequence = DOTween.Sequence().SetTarget(this);
        posSequence.AppendInterval(0.5f);
        // A strong hit darkens the background over 0.3 s before the launch.
        if(SlotValue >= SlotValueStrong){
            posSequence.AppendCallback(()=>{
                Background.Switch("StealDark", 0.3f);
            });
            posSequence.AppendInterval(0.3f);
        }
        // Notifies the parent minigame, then shakes the cameras and the bar with multiplier 1, 0.5
        // or 0.3; for example, a medium hit shakes the cameras 0.25 units vertically for 0.4 s.
        posSequence.AppendCallback(()=>{
            ((StealMiniGame) transform.parent.GetComponent<StealMiniGame>()).AttackLaunchComplete();
            float multiply = SlotValue >= SlotValueStrong ? 1 : (SlotValue >= SlotValueMedium ? 0.5f : 0.3f);
            GameManager.Instance.worldCamera.transform.DOShakePosition(multiply * shakeDuration, multiply * new Vector3(shakeX, shakeY, 0), shakeVibration, shakeRandomness).SetDelay(shakeDelay);
            GameManager.Instance.uiCamera.transform.DOShakePosition(multiply * shakeDuration, multiply * new Vector3(shakeX, shakeY, 0), shakeVibration, shakeRandomness).SetDelay(shakeDelay);
            GameManager.Instance.worldCamera.transform.DOShakeRotation(multiply * shakeRotationDuration, multiply * new Vector3(shakeRotationX, shakeRotationY, shakeRotationZ), shakeRotationVibration, shakeRotationRandomness).SetDelay(shakeRotationDelay);
            
            bar.transform.DOShakePosition(multiply * shakeBarDuration, multiply * new Vector3(shakeBarX, shakeBarY, 0), shakeBarVibration, shakeBarRandomness).SetDelay(shakeBarDelay);
        });

        posSequence.AppendInterval(0.2f);
        // Each cycle lasts 0.2 s, so a strong hit flickers for 1.4 s. The restore step strips the
        // five characters of "_dark", so each swap depends on the matching atlas entry.
        for(int i = 0; i < iterations; i++){
            posSequence.AppendCallback(()=>{
                barFrameLight.gameObject.SetActive(false);
                Background.Switch("StealDark", 0.0f);
                foreach(var darkSprite in darkSprites){
                     darkSprite.sprite = stealAtlas[darkSprite.sprite.name + "_dark"];
                }
                buttonImage.sprite = m_buttonDarkSprite;
                fillMask.material.SetTexture("_EmissionMap", m_fillDarkTexture);
            });
            posSequence.AppendInterval(0.1f);
            posSequence.AppendCallback(()=>{
                barFrameLight.gameObject.SetActive(true);
                Background.Switch("Default", 0.0f);
                foreach(var darkSprite in darkSprites){
                    darkSprite.sprite = stealAtlas[darkSprite.sprite.name.Substring(0, darkSprite.sprite.name.Length - 5)];
                }
                buttonImage.sprite = m_buttonSprite;
                fillMask.material.SetTexture("_EmissionMap", m_fillTexture);
            });
            posSequence.AppendInterval(0.1f);
        }
        
        // Returns XPos to 0 over 0.3 s and refreshes the visuals on each update, since no sweep
        // tween is running to call UpdatePosition; Resume or Init starts a new sweep.
        posSequence.AppendCallback(()=>{
            DOTween.To(()=> XPos, x=> XPos = x, 0, 0.3f).SetTarget(this).OnUpdate(()=>{
                
                UpdatePosition();
            }).OnComplete(()=>{
            });
        });
        posSequence.Play();

    }

    void OnDisable(){
        // The looping tweener, and the stop sequence and its return tween (targeted at this bar),
        // are killed without completing, so a disabled bar does not jump XPos to an end value.
        posTweener.Kill(false);
        DOTween.Kill(this, false);
    }
}
