/*
 * Takes the Text component from the assigned object at Start and shows the account transfer key in
 * it once a network login succeeds; a failed login only logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using HyperionApi;
using HyperionApi.Network;

public class UserIdController : MonoBehaviour {

    public GameObject userIdText;
    private Text _userId;
	// Use this for initialization
	void Start () {
        _userId = userIdText.GetComponent<Text>();
        Hyperion.Network.OnLoginSuccessfully += () => 
            {
                _userId.text = NetworkController.Instance.AccountTransferKey();
            };
        Hyperion.Network.OnLoginFailed += () =>
            {
                Debug.LogWarning("TransferAccount: User not loged!");
            };
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
