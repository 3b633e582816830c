/*
 * Reads "zodiac.ab" from StreamingAssets at Start, logs its JSON text asset and instantiates its
 * "duck01" prefab. It also logs a Resources text asset and parses the bundle JSON into
 * Test_ARItem, whose fields JsonUtility fills by name.
 */
using UnityEngine;

public class Test_Load : MonoBehaviour
{
    public  Test_ARItem item;

    // Use this for initialization
    void Start()
    {
        AssetBundle bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AB" + "/zodiac.ab");
        var json = bundle.LoadAsset<TextAsset>("zodiacjson").text;
        Debug.Log(json);

        GameObject go = bundle.LoadAsset<GameObject>("duck01");
        Instantiate(go);
        var json1 = Resources.Load<TextAsset>("Zodiac").text;
        Debug.Log(json1);
        item = JsonUtility.FromJson<Test_ARItem>(json);
        Debug.Log("json load image:" + item.image);
        // Unload(false) frees the bundle but keeps already loaded assets, so the instantiated
        // prefab stays intact.
        bundle.Unload(false);
    }
    

    // Update is called once per frame
    void Update()
    {

    }
}

[System.Serializable]
public class Test_ARItem
{
    public int id;
    public string image;
    public string name;
    public string model;
    public string audio;
}
