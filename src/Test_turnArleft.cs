/*
 * Logs once per left mouse press: the flag clears on the first held frame and is set again only on
 * release.
 */
using UnityEngine;

public class Test_turnArleft : MonoBehaviour
{
    private bool mouseButton = true;
    public Test_Brower test_Brower;

    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            mouseButton = true;
        }
        if (Input.GetMouseButton(0) && mouseButton)
        {
            Debug.Log("1");
            mouseButton = false;

        }
    }

}
