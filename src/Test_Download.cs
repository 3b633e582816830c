using UnityEngine;

/// <summary>
/// Empty test component.
/// </summary>
public class Test_Download : MonoBehaviour
{
    public Test_Download()
    {
        
    }
    void Start()
    {
        

    }
    // Update is called once per frame
    void Update()
    {

    }
}
