using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadScene : MonoBehaviour
{
    void Start()
    {
        // The disconnect is flagged intentional before closing the socket.
        if (Engine.Main != null)
        {
            Engine.Main.NotifyIntentionalDisconnect();
            Engine.Main.DisconnectSocket();
        }
        DeleteAll();
        UnloadAllScenesExcept("Reload");
        // Loads build index 0 in single mode, replacing all loaded scenes.
        SceneManager.LoadScene(0);

    }

    // Update is called once per frame
    void Update()
    {

    }


    public void DeleteAll()
    {
        GameObject[] allGameObjects = FindObjectsByType<GameObject>();
        foreach (GameObject go in allGameObjects)
        {
            // The tween libraries' persistent hosts are spared so their managers survive the
            // reload.
            if (go.name != "[DOTween]" && go.name != "~LeanTween")
            {
                Destroy(go);
            }
        }
    }

    private void UnloadAllScenesExcept(string sceneName)
    {
        // Get the total number of scenes currently loaded
        int sceneCount = SceneManager.sceneCount;

        // The count is read once up front, so unloads started in the loop do not change which
        // indices are visited.
        for (int i = 0; i < sceneCount; i++)
        {
            // Get the scene at the current index
            Scene scene = SceneManager.GetSceneAt(i);

            // Check if the scene is NOT the one we want to keep
            print(scene.name);
            if (scene.name != sceneName)
            {
                // Unload the scene
                SceneManager.UnloadSceneAsync(scene);
            }
        }
    }
}
