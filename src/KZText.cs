/*
 * Drives a text label built from a required TextMeshPro child named front and optional back and
 * fallback children, keeping their text, colour and size in step. Setting text uppercases it into
 * front and back. When a legacy fallback Text exists, it also checks whether the parsed
 * TextMeshPro output loses spaces; if it does, the fallback is shown and front and back are
 * hidden. DOFade and Width read whichever side is active. ExecuteInEditMode makes Awake run in the
 * editor too.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

[ExecuteInEditMode]

public class KZText : MonoBehaviour
{
    TextMeshProUGUI back;
    TextMeshProUGUI front;
    Text fallback;

    /// <summary>
    /// Set only by CheckEnableFallback, which runs only when fallback exists, so true implies
    /// fallback is non-null.
    /// </summary>
    bool fallbackEnabled;
    Font font;

    void Awake()
    {
        front = transform.Find("front").GetComponent<TextMeshProUGUI>();

        var backT = transform.Find("back");
        if (backT != null)
        {
            back = backT.GetComponent<TextMeshProUGUI>();
        }

        var fallbackT = transform.Find("fallback");
        if (fallbackT != null)
        {
            fallback = fallbackT.GetComponent<Text>();
        }
    }

    public string text
    {
        get
        {
            return front.text;
        }
        set
        {
            front.text = value.ToUpper();
            // Rebuilds the mesh immediately so GetParsedText in CheckEnableFallback sees the new
            // text.
            front.ForceMeshUpdate(true);
            if (back != null)
            {
                back.text = front.text;
            }
            if (fallback != null)
            {
                // The fallback gets the text as given, not uppercased.
                fallback.text = value;
                CheckEnableFallback();
            }
        }
    }

    public Color color
    {
        get
        {
            return front.color;
        }
        set
        {
            front.color = value;
            if (back != null)
            {
                back.color = value;
            }
            if (fallback != null)
            {
                fallback.color = value;
            }
        }
    }

    public Tweener DOFade(float endValue, float duration)
    {
        if (fallbackEnabled)
        {
            return fallback.DOFade(endValue, duration);
        }
        else
        {
            // Tweens alpha only, starting from front's current alpha and writing it to front and
            // back while keeping their RGB.
            var t = DOTween.To(() => front.color.a,
                (float a) =>
                {
                    front.color = new Color(front.color.r, front.color.g, front.color.b, a);
                    if (back != null)
                    {
                        back.color = new Color(back.color.r, back.color.g, back.color.b, a);
                    }
                },
                endValue, duration);
            // Makes this component the tween's target, so DOTween calls keyed by target find this
            // tween.
            t.target = this;
            return t;
        }
    }

    public float Width
    {
        get
        {
            if (fallbackEnabled)
            {
                TextGenerator tg = new TextGenerator();
                TextGenerationSettings settings = fallback.GetGenerationSettings(fallback.rectTransform.rect.size);

                // Preferred width times world x scale plus 5 per character, times 0.01: 200 px,
                // scale 1 and 10 characters give (200 + 50) × 0.01 = 2.5.
                return (tg.GetPreferredWidth(fallback.text, settings) * transform.lossyScale.x + 5 * fallback.text.Length) * 0.01f;
            }
            else
            {
                return front.GetPreferredValues().x;
            }
        }
    }

    public int FontSize
    {
        get
        {
            return Mathf.RoundToInt(front.font.fontInfo.PointSize);
        }
    }

    public float FontScale
    {
        get
        {
            return front.fontSize;
        }
        set
        {
            front.fontSize = value;
            if (back != null)
            {
                back.fontSize = value;
            }
            if (fallback != null)
            {
                // Legacy Text takes whole sizes, so 23.7 becomes 23.
                fallback.fontSize = Mathf.FloorToInt(value);
            }
        }
    }

    public Font Font
    {
        get
        {
            if (font == null)
            {
                // Loads Fonts/ plus the first space-separated word of front's font asset name; a
                // null result is not cached and is retried on the next get.
                string fontName = front.font.name.Split(' ')[0];
                font = Resources.Load<Font>("Fonts/" + fontName);
            }

            return font;
        }
    }

    #region HELPER

    void CheckEnableFallback()
    {
        string parsedText = front.GetParsedText();
        int countInText = 0;
        int countInParsed = 0;
        foreach (var item in parsedText)
        {
            if (item == ' ')
            {
                countInParsed++;
            }
        }
        foreach (var item in front.text)
        {
            if (item == ' ')
            {
                countInText++;
            }
        }
        // A different space count between raw and parsed text switches to the fallback; equal
        // counts keep front and back visible.
        fallbackEnabled = !(countInParsed == countInText);
        fallback.gameObject.SetActive(fallbackEnabled);
        front.gameObject.SetActive(!fallbackEnabled);
        if (back != null)
        {
            back.gameObject.SetActive(!fallbackEnabled);
        }
    }

    #endregion
}
