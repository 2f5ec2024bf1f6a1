/*
 * Scrolls a sprite endlessly with two copies, tile1 and tile2, placed side by side inside a child
 * speedContainer. The container is offset so it moves at speed times the parent's x, giving a
 * parallax factor. Whenever a tile crosses world x = 0, the other tile jumps two widths to the far
 * side and the two swap roles.
 */
using UnityEngine;

public class TiledSprite : MonoBehaviour
{
    public Sprite sprite;

    public float scale;
    public float speed;

    Transform speedContainer;
    Transform left;
    Transform right;

    float spriteWidth;

    void Awake()
    {
        speedContainer = transform.Find("speedContainer");
        left = speedContainer.Find("tile1");
        right = speedContainer.Find("tile2");

        speedContainer.parent = transform;
        left.parent = right.parent = speedContainer;

        left.GetComponent<SpriteRenderer>().sprite = sprite;
        right.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    void Start()
    {
        right.localScale = left.localScale = new Vector3(scale, scale, 1f);
        spriteWidth = scale * sprite.bounds.size.x;
        left.position = new Vector3(-0.5f * spriteWidth, left.position.y, left.position.z);
        right.position = new Vector3(0.5f * spriteWidth, right.position.y, right.position.z);
    }

    void Update()
    {
        // Local x of (speed - 1) × parent world x: with speed 0.5 and the parent at x = 10, the
        // container sits at -5 locally, 5 in the world if unscaled.
        speedContainer.localPosition = new Vector3((speed - 1) * transform.position.x, speedContainer.localPosition.y, speedContainer.localPosition.z);

        // Width 10, tiles at -5 and 5: once left passes 0, right moves from about 10 to about -10
        // and becomes left.
        if (left.position.x > 0)
        {
            right.position = right.position + 2 * spriteWidth * Vector3.left;
            var temp = left;
            left = right;
            right = temp;
        }
        else if (right.position.x < 0)
        {
            left.position = left.position + 2 * spriteWidth * Vector3.right;
            var temp = left;
            left = right;
            right = temp;
        }
    }
}
