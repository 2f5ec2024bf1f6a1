/*
 * Bobs each child, or the object itself when it has none, up and back down forever with a sine
 * ease.
 */
using UnityEngine;
using DG.Tweening;

public class IslandTween : MonoBehaviour {

    public float offsetY;
    public float duration;
    public bool useCustomValues;

    private void Animate(Transform t) {
        Sequence sequence = DOTween.Sequence();
        // Without custom values the rise is a whole 1, 2 or 3 units, because the int overload of
        // Random.Range excludes 4. Each leg then lasts 3 s.
        float y = useCustomValues ? offsetY : Random.Range(1, 4);
        float d = useCustomValues ? duration : 3f;
        Tweener moveUp = t.DOLocalMoveY(t.localPosition.y + y, d).SetEase(Ease.InOutSine);
        Tweener moveDown = t.DOLocalMoveY(t.localPosition.y, d).SetEase(Ease.InOutSine);
        sequence.SetLoops(-1);
        sequence.Append(moveUp);
        sequence.Append(moveDown);
    }

    // Use this for initialization
    void Start() {
        if(transform.childCount > 0) {
            foreach(Transform t in transform)
                Animate(t);
        }
        else
            Animate(transform);
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
