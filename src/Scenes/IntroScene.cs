using UnityEngine;

// The first scene, built in code as Unity would load it: the maker's intro fades in, fades out and loads
// the main scene (S_SceneController, driven by its animation's events).
public static class IntroScene {
    public static void Build() {
        var intro = new GameObject("Intro", typeof(RectTransform), typeof(CanvasGroup), typeof(Animator));
        intro.GetComponent<Animator>().runtimeAnimatorController = MainScene.Controller(
            MainScene.Clip("Intro", 1f, 1f, "StarAnimation"), MainScene.Clip("FadeOut", 0.5f, 0.5f, "LoadNextScene"));
        intro.AddComponent<S_SceneController>().canvasGroup = intro.GetComponent<CanvasGroup>();
    }
}
