/*
 * Bootstraps the game. It publishes itself as the shared instance, fills the hard and easy weight
 * tables, loads the saved flags, then initialises the board controller and the UI. It also serves
 * atlas sprites, cropped textures and parsed colours to other code.
 */
using UnityEngine;
using UnityEngine.U2D;

public class GameManager : MonoBehaviour
{
    GameCtrl gameCtrl;
    UISystem uiSystem;
    public UISystem UI
    {
        get { return uiSystem; }
    }
    public SpriteAtlas atlas;

    public static GameManager instance;
    void Start()
    {
        // Set first, because the board and panel Init calls reach back through
        // GameManager.instance.
        instance = this;

        Application.targetFrameRate = 60;

        // Hard fills indexes 0 to 3 and easy 0 to 4, matching the tap-count bands
        // GameCtrl.GetWeightObj selects from.
        WeightObj.HardModel[0] = new WeightObj(new int[] { 1, 2 }, new int[] { 4, 1 }, new int[] { 1 }, new int[] { 1 });
        WeightObj.HardModel[1] = new WeightObj(new int[] { 1, 2 }, new int[] { 3, 2 }, new int[] { 1 }, new int[] { 1 });
        WeightObj.HardModel[2] = new WeightObj(new int[] { 1, 2 }, new int[] { 2, 3 }, new int[] { 1, 2 }, new int[] { 2, 3 });
        WeightObj.HardModel[3] = new WeightObj(new int[] { 2 }, new int[] { 1 }, new int[] { 1, 2 }, new int[] { 1, 1 });
        WeightObj.EasyModel[0] = new WeightObj(new int[] { 1, 2 }, new int[] { 7, 3 }, new int[] { 1, 2 }, new int[] { 4, 1 });
        WeightObj.EasyModel[1] = new WeightObj(new int[] { 1 }, new int[] { 1 }, new int[] { 1 }, new int[] { 1 });
        WeightObj.EasyModel[2] = new WeightObj(new int[] { 1 }, new int[] { 1 }, new int[] { 1, 2 }, new int[] { 4, 1 });
        WeightObj.EasyModel[3] = new WeightObj(new int[] { 1, 2 }, new int[] { 9, 1 }, new int[] { 1, 2, 4 }, new int[] { 6, 3, 1 });
        WeightObj.EasyModel[4] = new WeightObj(new int[] { 1, 2 }, new int[] { 4, 1 }, new int[] { 1, 2, 4 }, new int[] { 6, 3, 1 });
        // Flags must be cached before the UI Init, which reads the first-entry state.
        LocalSaveUtil.Init();
        gameCtrl = GetComponent<GameCtrl>();
        uiSystem = GetComponent<UISystem>();
        // uiSystem is assigned before this call because GameCtrl.Init reads UI.HGamePanel.
        gameCtrl.Init();

        uiSystem.Init();
    }

    public GameCtrl GetGameCtrl()
    {
        return gameCtrl;
    }

    public Sprite GetAtlasSprite(string name)
    {
        return atlas.GetSprite(name);
    }

    public Texture getTextureByName(string textureName)
    {
        // 检查 资源是否丢失
        if (!atlas)
        {
            Debug.LogError("SpriteAtlasCtrl lost atlas");
        }

        // Copies the sprite's rectangle out of the shared atlas texture into a new texture.
        // GetPixels needs the atlas texture to be readable, and every call allocates a fresh
        // texture.
        Sprite sprite = atlas.GetSprite(textureName); // 获取图集中的 图片
        Texture2D tex = sprite.texture; // 这里 返回的 texture 是 图集的 texture 
        Rect rect = sprite.textureRect; // 图片中的 大小

        Texture2D readableTexture = new Texture2D((int)rect.width, (int)rect.height); // 这里注意 width height 要是整型

        readableTexture.SetPixels(tex.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height)); // 这里是重点 将图集 texture截取后 重给 readableTexture 

        readableTexture.Apply(); //应用  

        return readableTexture; //返回
    }

    public static Color GetNewColor(string format)
    {
        // The parse result is ignored, so a bad string still returns whatever the out value holds.
        ColorUtility.TryParseHtmlString(format, out Color color);
        return color;
    }

    public void Test()
    {
        Debug.Log("测试");
    }

    public void ClearLocalDataForTest()
    {
        Debug.Log("Clear All Data");
        LocalSaveUtil.ClearForTest();
    }
}
