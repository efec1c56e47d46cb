/*
 * Caches the InputField from the assigned object at Start and, on Click_Login, passes the field's
 * current text to NetworkController.Instance.AccountTransfer.
 */
using UnityEngine;
using UnityEngine.UI;
using HyperionApi.Network;

public class LoginController : MonoBehaviour {

    public GameObject userIdInputField;

    private InputField _userId;
	// Use this for initialization
	void Start () {
        _userId = userIdInputField.GetComponent<InputField>();
	} 
	
	public void Click_Login()
    {
        NetworkController.Instance.AccountTransfer(_userId.text);
    }
}
