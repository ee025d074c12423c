// Stands in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dTiledSprite): they hold the sprite, colour, scale and size that the game sets; nothing is drawn.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    public string spriteName = "";
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    public void SetSprite(string name)
    {
        spriteName = name;
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);

    // The real sprite rebuilds its mesh here; this one has no mesh.
    public void ForceBuild()
    {
    }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);
}
