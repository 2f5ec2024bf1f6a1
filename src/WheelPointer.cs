/*
 * Drives a wheel's pointer: the HingeJoint2D motor and limits are switched on and off together,
 * and a paused, looping rotation can be played to imitate the pointer repeatedly hitting a peg.
 */
using UnityEngine;
using DG.Tweening;
using Game.Common;

public class WheelPointer:MonoBehaviour{
	public bool motorEnabled;
	private Sequence fakeHitSequence;

	private GameObject fakeHitSequenceDelayedCall;

	private void Awake(){
		motorEnabled=true;
		fakeHitSequence=DOTween.Sequence();
		// The pointer flicks to 290 degrees and back to 315, and the Yoyo loops with -1 repeat
		// this until the sequence is paused.
		fakeHitSequence.Append(transform.DOLocalRotate(new Vector3(0,0,290),0.1f).SetEase(Ease.Linear));
		fakeHitSequence.Append(transform.DOLocalRotate(new Vector3(0,0,315),0.08f).SetEase(Ease.Linear));
		fakeHitSequence.SetLoops(-1,LoopType.Yoyo);
		fakeHitSequence.Pause();
	}

	private void OnTriggerEnter2D(Collider2D other){
	}

	public void StartFakeHitAnimation(){
		//Put the pointer right before the hit position
		transform.DOLocalRotate(new Vector3(0,0,315),0.1f);

		// The loop restarts only after the 0.1s move to 315 ends; StopFakeHitAnimation destroys
		// the object this call returns.
		fakeHitSequenceDelayedCall=Utils.DelayedCall(transform,0.1f,()=>{
			fakeHitSequence.Restart(true);
		});
	}

	public void StopFakeHitAnimation(){
		if(fakeHitSequenceDelayedCall!=null){
			DestroyImmediate(fakeHitSequenceDelayedCall);
		}

		if(fakeHitSequence!=null){
			fakeHitSequence.Pause();
		}
	}

	public void DisableMotor(){
		GetComponent<HingeJoint2D>().useMotor=false;
		GetComponent<HingeJoint2D>().useLimits=false;
		// motorEnabled mirrors the joint's motor state for code that reads it.
		motorEnabled=false;
	}

	public void EnableMotor(){
		GetComponent<HingeJoint2D>().useMotor=true;
		GetComponent<HingeJoint2D>().useLimits=true;
		motorEnabled=true;
	}
}
