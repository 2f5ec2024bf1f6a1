/*
 * Shows an integer as a clipped fill sprite with an optional text label, and can tween it toward
 * new values. Awake looks up the front fill, the middle "pending" fill and the label among the
 * children. Any of the three may be missing, and the matching drawing is then skipped. Setters
 * store the target and drive float fields, directly or through DOTween. UpdateProgress runs every
 * frame and turns those fields into clip fractions and label text. It writes to the sprites and
 * the label only when the result differs from what it cached last time.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class ProgressBar : MonoBehaviour
{
	public float animationDuration;
	public bool showTotal;
	public bool showGradient = false;
    public int value = 0;
    /// <summary>
    /// Float fill position of the front sprite. It is tweened separately from the integer value, so
    /// the fill can move smoothly while the label counts in whole numbers.
    /// </summary>
    public float animatedValue;
    public int targetValue = 0;
    public bool showPendingAnimation;
    public float pendingAnimationDuration;
    public float pendingAnimationDelay;
    public int maxDigits;
    public bool onYAxis;

    /// <summary>
    /// Fill position of the middle sprite. It trails animatedValue by the delay set in
    /// AnimatedValue, so the gap between the two fills shows the recent gain or loss.
    /// </summary>
    float pendingAnimatedValue;
    int maxValue;
    ClippingAndGradients progressSprite;
    ClippingAndGradients pendingProgressSprite;
    KZText valueText;

    const float epsilon = 0.1F;

    /// <summary>
    /// These caches start at -1, which no real clip fraction or label value matches, so the first
    /// UpdateProgress always writes to the sprites and the label.
    /// </summary>
    float currAnimationProgress = -1f;
    float currPendingAnimationProgress = -1f;
    int currTextValue = -1;

    void Awake()
    {
        var t = transform.Find("ProgressFront");
        if (t != null)
        {
            progressSprite = t.GetComponent<ClippingAndGradients>();
        }

        t = transform.Find("ProgressMid");
        if (t != null)
        {
            pendingProgressSprite = t.GetComponent<ClippingAndGradients>();
        }

        t = transform.Find("Text");
        if (t != null)
        {
            valueText = t.GetComponent<KZText>();
        }

        // Overrides any inspector value, so labels are always shortened to five digits.
        maxDigits = 5;
    }

    // Use this for initialization
    void Start()
    {
        UpdateProgress();
    }

    public void UpdateProgress()
    {
        // Clip is the hidden fraction. With maxValue 200 and animatedValue 50 it is 1 - 0.25 =
        // 0.75, so a quarter of the bar shows. A maxValue of 0 clips fully and avoids dividing by
        // zero.
        float clipRight = maxValue == 0?1: 1f - animatedValue / (float)maxValue;
        float clipRightPending = maxValue == 0?1: 1f - pendingAnimatedValue / (float)maxValue;

        // The pending fraction is part of the check even though only the front sprite is tested
        // for null, so a moving middle fill also triggers a redraw.
        if (progressSprite != null && (clipRight != currAnimationProgress || clipRightPending != currPendingAnimationProgress))
        {
            currAnimationProgress = clipRight;
            currPendingAnimationProgress = clipRightPending;

            if (onYAxis)
            {
                progressSprite._ClipUp = clipRight;
            }
            else
            {
                progressSprite._ClipRight = clipRight;
            }

            if (showPendingAnimation)
            {
                clipRight = maxValue == 0?1: 1f - pendingAnimatedValue / (float)maxValue;

                if (onYAxis)
                {
                    pendingProgressSprite._ClipUp = clipRight;
                }
                else
                {
                    pendingProgressSprite._ClipRight = clipRight;
                }
            }
        }

        // The label is rebuilt only when the integer value (or MaxValue) changes, so tweens that
        // move the float fill do not reformat text each frame.
        if (valueText != null && value != currTextValue)
        {
            currTextValue = value;
            string newText = showTotal? string.Format("{0}/{1}", Utils.NumberToShortString(value, maxDigits), Utils.NumberToShortString(maxValue, maxDigits)): string.Format("{0}", Utils.NumberToShortString(value, maxDigits));
            if (valueText != null)
            {
                valueText.text = newText;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
       UpdateProgress();
    }

    public int MaxValue
    {
        set
        {
            maxValue = value;
            // The label shows the maximum too, so it is rebuilt at the next update.
            currTextValue = -1;
        }
        get
        {
            return maxValue;
        }
    }

	public int Value
	{
		set
		{
            // Snaps every field to the new value with no tween, so the bar and label jump straight
            // there.
            this.value = value;
		    targetValue = value;
            animatedValue = value;
		    pendingAnimatedValue = value;

            UpdateProgress();
		}
		get
		{
			return value;
		}
	}

	public int AnimatedValue
	{
		set
		{
			// Only a change of target starts tweens, so setting the current target again does
			// nothing. The getter returns the target, not the value shown mid-tween.
			if (value != targetValue)
			{
                // The gradient flash runs only on increases. It must run before the tweens start
                // so it can read the fill as it is now.
                if (showGradient && value > targetValue)
                {
                    targetValue = value;
                    SetGradientAnimation();
                }
                else
                {
                    targetValue = value;
                }
                    
				DOTween.To(() => this.value, x => this.value = x, value, animationDuration)
						.SetEase(Ease.OutCirc);

                DOTween.To(() => animatedValue, x => animatedValue = x, value, animationDuration)
                    .SetEase(Ease.OutCirc);

                // Example: animationDuration 0.5, pendingAnimationDelay 0.2,
                // pendingAnimationDuration 0.3. The front fill settles at 0.5 s, and the middle
                // fill moves from 0.7 s to 1.0 s.
                DOTween.To(() => pendingAnimatedValue, x => pendingAnimatedValue = x, value, pendingAnimationDuration)
                    .SetEase(Ease.OutCirc).SetDelay(animationDuration + pendingAnimationDelay);

                UpdateProgress();
			}
		}
		get
		{
			return targetValue;
		}
	}

    /// <summary>
    /// Sets gradient bounds on the front sprite in filled-fraction units (1 - clip). It starts with
    /// the minimum at the fill shown now and the maximum halfway to the target. With maxValue 100,
    /// a current clip of 0.6 and a target of 80, that gives a minimum of 0.4 and a maximum of (0.8
    /// + 0.4) / 2 = 0.6. After 0.2 s both ease in toward the target: the maximum to 1.05 and the
    /// minimum to 0.8.
    /// </summary>
    void SetGradientAnimation()
    {
        if (progressSprite != null)
        {
            if (onYAxis)
            {
                progressSprite._MinGrad = 1f - progressSprite._ClipUp;
                progressSprite._MaxGrad = ((float)targetValue / (float)maxValue + progressSprite._MinGrad) * 0.5f;

                // Tweens the minimum to its own current value, which holds it in place for
                // animationDuration.
                DOTween.To(() => progressSprite._MinGrad, x => progressSprite._MinGrad = x, progressSprite._MinGrad, animationDuration)
                    .SetEase(Ease.OutCubic);

                DOTween.To(() => progressSprite._MaxGrad, x => progressSprite._MaxGrad = x, (float)targetValue / (float)maxValue + 0.25f, pendingAnimationDuration + animationDuration + pendingAnimationDelay)
                    .SetDelay(0.2f).SetEase(Ease.InExpo);

                DOTween.To(() => progressSprite._MinGrad, x => progressSprite._MinGrad = x, (float)targetValue / (float)maxValue, pendingAnimationDuration + animationDuration + pendingAnimationDelay)
                    .SetDelay(0.2f).SetEase(Ease.InExpo);
            }
            else
            {
                // The same sequence as the vertical branch, applied to the right-edge gradient
                // fields.
                progressSprite._MinRightGrad = 1f - progressSprite._ClipRight;
                progressSprite._MaxRightGrad = ((float)targetValue / (float)maxValue + progressSprite._MinRightGrad) * 0.5f;

                DOTween.To(() => progressSprite._MinRightGrad, x => progressSprite._MinRightGrad = x, progressSprite._MinRightGrad, animationDuration)
                    .SetEase(Ease.OutCubic);

                DOTween.To(() => progressSprite._MaxRightGrad, x => progressSprite._MaxRightGrad = x, (float)targetValue / (float)maxValue + 0.25f, pendingAnimationDuration + animationDuration + pendingAnimationDelay)
                    .SetDelay(0.2f).SetEase(Ease.InExpo);

                DOTween.To(() => progressSprite._MinRightGrad, x => progressSprite._MinRightGrad = x, (float)targetValue / (float)maxValue, pendingAnimationDuration + animationDuration + pendingAnimationDelay)
                    .SetDelay(0.2f).SetEase(Ease.InExpo);
            }
        }
    }
}
