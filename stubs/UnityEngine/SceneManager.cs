// Stand-in for Unity's engine (UnityEngine.SceneManagement): loads a scene the host registered, at the end of the frame.
namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        public static void LoadScene(int sceneBuildIndex) {
            EngineHost.RequestScene(sceneBuildIndex);
        }
    }
}
