/*
 * Shows an arrow and a beam over an island. Awake hides both sprites, keeps their starting alphas
 * and starts an endless bob on the arrow. DoFadeIn and DoFadeOut then tween the container's height
 * and both alphas between hidden and shown.
 */
using UnityEngine;
using DG.Tweening;

public class HomeIslandIndicator : MonoBehaviour {
    Transform ArrowContainer;
    SpriteRenderer ArrowSprite;
    SpriteRenderer BeamSprite;
    private float m_arrowClearRelativeY = 20;
    float m_originalArrowAlpha;
    float m_originalGlowSpriteAlpha;
    private void Awake()
    {
        ArrowContainer = transform.Find("ArrowContainer");
        ArrowSprite = ArrowContainer.Find("Arrow").GetComponent<SpriteRenderer>();
        BeamSprite = transform.Find("Beam").GetComponent<SpriteRenderer>();

        // These are read before the alphas are zeroed below, so DoFadeIn can restore them.
        m_originalArrowAlpha = ArrowSprite.color.a;
        m_originalGlowSpriteAlpha = BeamSprite.color.a;
        
        ArrowSprite.color = new Color(ArrowSprite.color.r, ArrowSprite.color.g, ArrowSprite.color.b, 0);
        BeamSprite.color = new Color(BeamSprite.color.r, BeamSprite.color.g, BeamSprite.color.b, 0);
        
        ArrowSprite.transform.DOLocalMoveY(-.8f, 0.7f)
            .SetRelative()
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InQuad);
      
    }
                
    public void DoFadeIn(float animationTime)
    {
        // Running moves and fades are stopped first, so rapid in and out calls don't fight. The
        // bob targets the arrow's transform, not its renderer, so it keeps running.
        ArrowContainer.transform.DOKill();
        ArrowSprite.DOKill();
        BeamSprite.DOKill();
        // This is an absolute target, so the container returns to 0 however many relative
        // fade-outs came before.
        ArrowContainer.transform.DOLocalMoveY(0, animationTime);
        ArrowSprite.DOFade(m_originalArrowAlpha, animationTime);
        BeamSprite.DOFade(m_originalGlowSpriteAlpha, animationTime);
    }
    
    public void DoFadeOut(float animationTime)
    {
        ArrowContainer.transform.DOKill();
        ArrowSprite.DOKill();
        BeamSprite.DOKill();
        ArrowContainer.transform.DOLocalMoveY(m_arrowClearRelativeY, animationTime).SetRelative();
        ArrowSprite.DOFade(0f, animationTime);
        BeamSprite.DOFade(0f, animationTime);
    }
}
