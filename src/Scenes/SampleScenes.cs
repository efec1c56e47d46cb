using UnityEngine;
using UnityEngine.UI;

// The SDK's sample scenes, built in code as Unity would load them: the SDK's object of the main scene,
// then only the objects, components and FindChild names each sample looks up.
public static class SampleScenes {
    // LoginController and UserIdController: the device's transfer key shown, another user's key typed in.
    public static void Login() {
        MainScene.BuildHyperion();
        var canvas = new GameObject("LoginCanvas", typeof(RectTransform));
        GameObject key = Ui(canvas.transform, "UserId", typeof(Text), typeof(UserIdController));
        key.GetComponent<UserIdController>().userIdText = key;
        GameObject input = Ui(canvas.transform, "UserIdInput", typeof(InputField));
        Ui(canvas.transform, "Login", typeof(LoginController)).GetComponent<LoginController>().userIdInputField = input;
    }

    // LeaderboardUIController: rows UserScoreObject1.. with a NameText and a ScoreText each.
    public static void Leaderboard() {
        MainScene.BuildHyperion();
        Rows(new GameObject("Leaderboard", typeof(RectTransform)), 3).AddComponent<LeaderboardUIController>();
    }

    // LeaderboardUiControllerFacebook: the same rows, for the Facebook friends' scores.
    public static void LeaderboardFacebook() {
        MainScene.BuildHyperion();
        Rows(new GameObject("Leaderboard", typeof(RectTransform)), 3).AddComponent<DraneVik.LeaderboardUiControllerFacebook>();
    }

    static GameObject Rows(GameObject panel, int count) {
        for (int i = 1; i <= count; i++) {
            GameObject row = Ui(panel.transform, "UserScoreObject" + i);
            Ui(row.transform, "NameText", typeof(Text));
            Ui(row.transform, "ScoreText", typeof(Text));
        }
        return panel;
    }

    static GameObject Ui(Transform parent, string name, params System.Type[] components) {
        var go = new GameObject(name, typeof(RectTransform));
        foreach (System.Type component in components) go.AddComponent(component);
        go.transform.SetParent(parent, false);
        return go;
    }
}
