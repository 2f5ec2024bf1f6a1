/*
 * Static helpers for Unity scenes: timing, number and timer text, fading, destruction, hierarchy
 * walks and query-string parsing. DelayedCall, TweenText and KZTweenText each create a throwaway
 * child GameObject that drives a DOTween tween and is removed through this class's Destroy when
 * the tween ends. That Destroy kills DOTween tweens on the object and its descendants before
 * removing it. The two text tweens reformat the counter each frame through NumberToShortString,
 * whose output they can later parse back once separators and suffixes are stripped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Utils : MonoBehaviour
{
	public const string defaultBlueColor = "^C024D71FF";

	public static int CurrEpocTime
	{
		// Whole seconds since the Unix epoch in UTC; the cast to int drops the fraction.
		get { return (int) (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds; }
	}

	//Sets the sprite alpha
	public static void SetAlpha(SpriteRenderer sprite, float alpha)
	{
		sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
	}

	/// <summary>
	/// Uses a tween as a timer: the dummy's movement has no visible purpose, only its duration.
	/// Parenting it to caller means it is destroyed with caller, and the callback then never runs.
	/// </summary>
	public static GameObject DelayedCall(Transform caller, float delay, Action function)
	{
		GameObject tweenDummy = new GameObject();
		tweenDummy.name = "tweenDummy";
		tweenDummy.transform.parent = caller;
		tweenDummy.transform.position = Vector3.zero;
  
		// SetUpdate(false) keeps the tween on scaled time, so Time.timeScale stretches or freezes
		// the delay.
		tweenDummy.transform.DOMove(Vector2.right, delay, false).SetUpdate(false).OnComplete(() =>
		{
			// Resolves to this class's Destroy, not Object.Destroy, because the derived static
			// overload wins overload resolution.
			Destroy(tweenDummy, 0f);
			function.Invoke();
		});
  
		return tweenDummy;
	}
 
	/// <summary>
	/// The start value is read back from the label's current text, so it must parse as an int once
	/// commas, K, M and % are removed; otherwise int.Parse throws before any tween starts.
	/// </summary>
	public static void TweenText(Text text, int targetValue, float duration, string format = "{0}", Action onComplete = null)
	{
		GameObject tweenHelperObj = new GameObject("TweenTextHelper"); 
		tweenHelperObj.transform.parent = text.transform;
		TweenTextHelper helper = tweenHelperObj.AddComponent<TweenTextHelper>();
		helper.Value = int.Parse(text.text.Replace(",", string.Empty).Replace("K", string.Empty).Replace("M", string.Empty).Replace("%", string.Empty));
		helper.Format = format;
		DOTween.To(() =>
		{
			return helper.Value;
		}, x =>
		{
			helper.Value = x;
		}, targetValue, duration).OnUpdate(() =>
		{
			// maxDigits 10 keeps every value below 10^10 in full with group separators, e.g. 12345
			// shows as "12,345", which the parse above can read back.
			text.text = string.Format(helper.Format, NumberToShortString((long) helper.Value, 10));
		}).OnComplete(() =>
		{
			Destroy(tweenHelperObj, 0f);
			if (onComplete != null)
			{
				onComplete.Invoke();
			}
		});
	}
	
	/// <summary>
	/// Same steps as TweenText, applied to a KZText, with a default duration of 0.5 seconds.
	/// </summary>
	public static void KZTweenText(KZText text, int targetValue, float duration = 0.5f, string format = "{0}", Action onComplete = null)
	{
		GameObject tweenHelperObj = new GameObject("TweenTextHelper"); 
		tweenHelperObj.transform.parent = text.transform;
		TweenTextHelper helper = tweenHelperObj.AddComponent<TweenTextHelper>();
		helper.Value = int.Parse(text.text.Replace(",", string.Empty).Replace("K", string.Empty).Replace("M", string.Empty).Replace("%", string.Empty));
		helper.Format = format;
		DOTween.To(() =>
		{
			return helper.Value;
		}, x =>
		{
			helper.Value = x;
		}, targetValue, duration).OnUpdate(() =>
		{
			text.text = string.Format(helper.Format, NumberToShortString((long) helper.Value, 10));
		}).OnComplete(() =>
		{
			Destroy(tweenHelperObj, 0f);
			if (onComplete != null)
			{
				onComplete.Invoke();
			}
		});
	}

	/// <summary>
	/// Set a child trrandform to a parent, keeping its local position, rotation and scale values.
	/// </summary>
	/// <param name="child">the child</param>
	/// <param name="parent">the parent</param>
	public static void SetParent(Transform child, Transform parent)
	{
		var localPosition = child.localPosition;
		var localRotation = child.localRotation;
		var localScale = child.localScale;
		// Assigning Transform.parent keeps the world pose, so the saved local values are written
		// back afterwards.
		child.parent = parent;
		child.localPosition = localPosition;
		child.localRotation = localRotation;
		child.localScale = localScale;
	}
	
	/// <summary>
	/// Starts at the object's parent, so the object's own name is never matched; returns the
	/// nearest matching ancestor, or null at the root.
	/// </summary>
	public static GameObject FindParentByName(GameObject gameObject, string parentName)
	{
		for (GameObject go = gameObject; go.transform.parent != null; go = go.transform.parent.gameObject)
			if (go.transform.parent.name == parentName)
				return go.transform.parent.gameObject;

		return null;
	}
	
	/// <summary>
	/// Ordered to match the values array in FormatTimerText: weeks, days, hours, minutes, seconds.
	/// </summary>
	public static readonly string[] timerFormatSuffices = { "w", "d", "h", "m", "s" };
    
	/// <summary>
	/// With maxDigits 5 and decimalDigits 1, 123456 is at least 10^5 and below 10^8, so
	/// 123456*10/1000 = 1234.56 floors to 1234, divides to 123.4 and prints "123.4K"; the value is
	/// floored, never rounded.
	/// </summary>
	public static string NumberToShortString(float number, int maxDigits = 5, int decimalDigits = 0)
	{
		if (number < Mathf.Pow(10, maxDigits))
			return string.Format("{0:#,0}", number);
		else if (number < Mathf.Pow(10, maxDigits + 3))
			return string.Format("{0:#,#.##}K", Mathf.FloorToInt(number * Mathf.Pow(10, decimalDigits) / Mathf.Pow(10, 3)) / Mathf.Pow(10, decimalDigits));
		else
			return string.Format("{0:#,#.##}M", Mathf.FloorToInt(number * Mathf.Pow(10, decimalDigits) / Mathf.Pow(10, 6)) / Mathf.Pow(10, decimalDigits));
	}

	/// <summary>
	/// Integer variant with no decimals: 1234567 with maxDigits 5 is below 10^8, so 1234567/1000
	/// truncates to 1234 and prints "1,234K".
	/// </summary>
	public static string NumberToShortString(long number, int maxDigits = 5)
	{
		if (number < Mathf.Pow(10, maxDigits))
			return string.Format("{0:#,0}", number);
		else if (number < Mathf.Pow(10, maxDigits + 3))
			return string.Format("{0:#,#.##}K", (long) (number / Mathf.Pow(10, 3)));
		else
			return string.Format("{0:#,#.##}M", (long) (number / Mathf.Pow(10, 6)));
	}
	
	/// <summary>
	/// Joins every argument with ", " including after the last one and prefixes Time.time.
	/// </summary>
	public static void Log(params object[] args){
		
		string str = string.Empty;
		for(int i = 0; i<args.Length; i++){
			str += args[i].ToString() + ", ";
		}

		Debug.Log(Time.time + " - " + str);
	}
	
    /// <summary>
    /// Reads the low 24 bits as 0xRRGGBB, e.g. 0x336699 gives R 51, G 102, B 153; higher bits are
    /// ignored and alpha is always 255.
    /// </summary>
    public static Color32 ColorFromHex(int HexVal)
    {
        byte R = (byte)((HexVal >> 16) & 0xFF);
        byte G = (byte)((HexVal >> 8) & 0xFF);
        byte B = (byte)((HexVal) & 0xFF);
        return new Color32(R, G, B, 255);
    }

	/// <summary>
	/// Prints at most numberOfComponents adjacent units, starting at the largest nonzero one.
	/// </summary>
	public static string FormatTimerText(int timer, int numberOfComponents = 2)
	{
		if (numberOfComponents <= 0)
			return string.Empty;
		if (timer <= 0)
			return "0s";
		var seconds = timer % 60;
		var minutes = timer / 60 % 60;
		var hours = timer / 3600 % 24;
		var days = timer / 86400 % 7;
		var weeks = timer / 604800;
		var values = new int[] { weeks, days, hours, minutes, seconds };
		// Fallback start keeps the last numberOfComponents units when no earlier unit is nonzero.
		var startIndex = values.Length - numberOfComponents;
		for (var i = 0; i <= values.Length - numberOfComponents; i++)
		{
			if (values[i] != 0)
			{
				startIndex = i;
				break;
			}
		}
		// Drops leading zero units from the window. For timer 5: values [0,0,0,0,5] start at 3,
		// values[3] is 0, so start becomes 4 with one component and the result is "5s". For 3605:
		// [0,0,1,0,5] starts at 2 and gives "1h 0m", since zeros after the first unit stay.
		for (var i = startIndex; i < values.Length; i++)
		{
			if (values[i] == 0)
			{
				startIndex++;
				numberOfComponents--;
			}
			else
			{
				break;
			}
		}
		var sb = new StringBuilder();
		for (var i = 0; i < numberOfComponents; i++)
			sb.AppendFormat("{0}{1} ", values[startIndex + i], timerFormatSuffices[startIndex + i]);
		// Removes the trailing space left by the last AppendFormat.
		sb.Remove(sb.Length - 1, 1);
		return sb.ToString();
	}

	/// <summary>
	/// Coroutine that polls once per frame until layer 0's normalized time passes 1, the end of its
	/// first play, or the animator is gone; the callback runs in both cases.
	/// </summary>
	public static IEnumerator WaitForAnimation (Animator animator, Action callback)
	{
		while ( (animator != null) && (animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1f)  ) { 
			yield return new WaitForEndOfFrame ();
		}
		
		callback();
	}

	/// <summary>
	/// Only active objects are found, obj included, because GetComponentsInChildren is called
	/// without includeInactive. Animated fades take 0.5 seconds; otherwise alpha jumps to 1 at
	/// once, keeping RGB.
	/// </summary>
	public static void Show(GameObject obj, bool animate)
	{
		if (animate){
			foreach (SpriteRenderer child in obj.GetComponentsInChildren<SpriteRenderer>())
				child.DOFade(1f, 0.5f);
			foreach (Image child in obj.GetComponentsInChildren<Image>())
				child.DOFade(1f, 0.5f);
			foreach (Text child in obj.GetComponentsInChildren<Text>())
				child.DOFade(1f, 0.5f);
			foreach (KZText child in obj.GetComponentsInChildren<KZText>())
				child.DOFade(1f, 0.5f);
		}
		else {
			foreach (SpriteRenderer child in obj.GetComponentsInChildren<SpriteRenderer>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 1);
			foreach (Image child in obj.GetComponentsInChildren<Image>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 1);
			foreach (Text child in obj.GetComponentsInChildren<Text>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 1);
			foreach (KZText child in obj.GetComponentsInChildren<KZText>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 1);
		}
	}

	/// <summary>
	/// Mirror of Show with alpha 0.
	/// </summary>
	public static void Hide(GameObject obj, bool animate)
	{
		if (animate){
			foreach (SpriteRenderer child in obj.GetComponentsInChildren<SpriteRenderer>())
				child.DOFade(0, 0.5f);
			foreach (Image child in obj.GetComponentsInChildren<Image>())
				child.DOFade(0, 0.5f);
			foreach (Text child in obj.GetComponentsInChildren<Text>())
				child.DOFade(0, 0.5f);
			foreach (KZText child in obj.GetComponentsInChildren<KZText>())
				child.DOFade(0, 0.5f);
		}
		else {
			foreach (SpriteRenderer child in obj.GetComponentsInChildren<SpriteRenderer>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 0);
			foreach (Image child in obj.GetComponentsInChildren<Image>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 0);
			foreach (Text child in obj.GetComponentsInChildren<Text>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 0);
			foreach (KZText child in obj.GetComponentsInChildren<KZText>())
				child.color = new Color(child.color.r, child.color.g, child.color.b, 0);
		}
	}

	/// <summary>
	/// Only the text between the first and second "?" is read, split on "&amp;". Pairs need exactly
	/// two non-empty parts around "=", so "a=" and "a=b=c" are skipped. A repeated key makes
	/// Dictionary.Add throw. Values are not URL-decoded, and a uri starting with "?" yields no
	/// pairs because the empty leading part is removed.
	/// </summary>
	public static Dictionary<string, string> GetParamsFromUriString(string uri)
	{
		Dictionary<string, string> output = new Dictionary<string, string>();

		var urlBreakByParamIndicator1 = uri.Split(new []{"?"}, StringSplitOptions.RemoveEmptyEntries);

		if (urlBreakByParamIndicator1.Length > 1)
		{
			var paramsBreakByParam2 = urlBreakByParamIndicator1[1].Split(new []{"&"}, StringSplitOptions.RemoveEmptyEntries);

			if (paramsBreakByParam2.Length > 0)
			{
				foreach (string param in paramsBreakByParam2)
				{
					var paramBreakIntoKeyValue = param.Split(new []{"="}, StringSplitOptions.RemoveEmptyEntries);

					if (paramBreakIntoKeyValue.Length == 2)
					{
						output.Add(paramBreakIntoKeyValue[0], paramBreakIntoKeyValue[1]);
					}
				}
			}
		}

		return output;
	}

	/// <summary>
	/// Depth-first; sets each node itself, not only the root.
	/// </summary>
	public static void SetActiveRecursively(GameObject rootObject, bool active) {
		rootObject.SetActive(active);
		foreach (Transform childTransform in rootObject.transform) {
			SetActiveRecursively(childTransform.gameObject, active);
		}
	}

	public static void KillDOTweensRecursively (Transform tr)
	{
		// DOKill(true) completes tweens before killing them, so targets jump to end values. The
		// list below includes tr and inactive descendants.
		tr.DOKill (true);
		foreach (Transform child in tr.GetComponentsInChildren<Transform>(true))
		{
			child.DOKill (true);
		}
	}

	/// <summary>
	/// Kills a tween or sequence kept in a field or list rather than found by its target; it stops
	/// where it is.
	/// </summary>
	public static void DestroyTween(Tween tween)
	{
		if (tween != null)
		{
			tween.Kill();
		}
	}

	public static void Destroy(GameObject go, float delay = 0)
	{
		if (go == null)
		{
			Debug.LogWarning("trying to destroy a null game object");
			return;
		}
		// After the delay the object may already be gone; Unity's overloaded null check catches
		// that.
		if (delay > 0)
		{
			DOVirtual.DelayedCall(delay, () =>
			{
				if (go != null)
				{
					KillDOTweensRecursively (go.transform);
					UnityEngine.Object.Destroy(go);
				}
			});
		}
		else
		{
			KillDOTweensRecursively (go.transform);
			UnityEngine.Object.Destroy(go);
		}
	}

	/// <summary>
	/// Recursive, e.g. "Root/Panel/Button"; an object with no parent returns just its name.
	/// </summary>
	public static string GetObjectPath(Transform tr)
	{
		if (tr.parent == null)
			return tr.name;
		else
			return string.Format("{0}/{1}", GetObjectPath(tr.parent), tr.name);
	}

	public const string orangeColor = "^cf90f";
	public const string yellowColor = "^cff0f";
	public const string greenColor = "^c090f";
	public const string whiteColor = "^cffff";
	public const string redColor = "^cf00f";

	public const string darkBrown      = "^C523412FF";

}

/// <summary>
/// Plain data holder with public fields and no behavior.
/// </summary>
public class AttackSlot {
	public int Multiplier;
	public float limit;
	public GameObject slotObj;
}
