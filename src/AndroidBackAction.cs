using UnityEngine;

public class AndroidBackAction : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// On Android, Escape is the back key; pressing it hands control back to the host app
		// through UIManager on this object.
		if (Application.platform == RuntimePlatform.Android) {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				GetComponent<UIManager>().ExitUnityToApp();
			} 
		} 
	}
}
