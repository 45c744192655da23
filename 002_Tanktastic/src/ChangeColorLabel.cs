/*
 * Copies the linked sprite's colour onto this object's label every frame; with no sprite, the
 * label keeps its colour.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class ChangeColorLabel : MonoBehaviour
{
    public UISprite sprite;

    private UILabel label;

    private void Start()
    {
        label = GetComponent<UILabel>();
    }

    private void Update()
    {
        if(sprite != null)
        {
            label.color = sprite.color;
        }
    }
}
