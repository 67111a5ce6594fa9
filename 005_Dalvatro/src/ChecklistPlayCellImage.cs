/*
 * Displays a sprite in a checklist cell and destroys both the sprite and the texture it was given
 * when the cell is destroyed, so the cell owns them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChecklistPlayCellImage : ChecklistPlayCell
{
    [SerializeField] Image image;

    Sprite sprite;
    Texture2D texture;

    public void Init(Sprite sprite, Texture2D texture)
    {
        image.sprite = sprite;
        this.sprite = sprite;
        this.texture = texture;
    }

    private void OnDestroy()
    {
        Destroy(sprite);
        sprite = null;

        Destroy(texture);
        texture = null;
    }
}
