using UnityEngine;

public class DelayedFontSetup : MonoBehaviour
{
    public string FontName;

    void Awake()
    {
        foreach (var collection in DelayedAssetList.Instance.Fonts)
        {
            // Font assets are matched by FontName with "data" appended. If nothing matches, the
            // text mesh keeps its font.
            if (collection.name == FontName + "data") // gotta add data cause it gets messed up in the build
            {
                GetComponent<tk2dTextMesh>().font = collection;
                GetComponent<tk2dTextMesh>().Commit();
                break;
            }
        }
    }
}
