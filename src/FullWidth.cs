using UnityEngine;
using UnityEngine.UI;

public class FullWidth : MonoBehaviour
{
    public WidthHeight Wh;
    public int TimesTheSame = 0;
    public Sprite Sprite;
    /// <summary>
    /// Sizes the LayoutElement from the sprite's aspect ratio every frame. It stops after three
    /// unchanged passes and starts again when the sprite changes.
    /// </summary>
    public void Resize()
    {
        Sprite sprite = GetComponent<Image>().sprite;
        if (sprite == null)
        {
            return;
        }
        
        if ((sprite != null && TimesTheSame < 3) || sprite != Sprite)
        {
            LayoutElement le = GetComponent<LayoutElement>();
            float width = GetComponent<RectTransform>().rect.width;
            float height = GetComponent<RectTransform>().rect.height;
            Vector2 bounds = GetComponent<Image>().sprite.bounds.size;
            // ratio is height over width. For example, a 200x100 sprite in a 400-wide rect gets
            // preferredHeight 200.
            float ratio = bounds.y / bounds.x;

            if (Wh == WidthHeight.Width)
            {
                if (le.preferredHeight != Mathf.RoundToInt(ratio * width))
                {
                    le.preferredHeight = Mathf.RoundToInt(ratio * width);
                    TimesTheSame = 0;
                    Sprite = sprite;
                }
                else
                {
                    TimesTheSame++;
                }
            } else
            {
                // Height mode compares and stores the unrounded value.
                if (le.preferredWidth != height / ratio)
                {
                    le.preferredWidth = height / ratio;
                    TimesTheSame = 0;
                    Sprite = sprite;
                }
                else
                {
                    TimesTheSame++;
                }
            }
        }
    }
    void Update()
    {
        Resize();
    }
}
