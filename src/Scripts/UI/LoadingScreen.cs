/*
 * Keeps one loading overlay alive across scene loads. The first instance becomes the static
 * Instance. LoadScene runs a coroutine on it that shows the overlay's first child, loads the scene
 * asynchronously, checks once per frame until it is done, then hides the overlay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour
{
    static LoadingScreen Instance;

    private void Awake()
    {
        if (!Instance) 
        {
            Instance = this;
        } 
        else 
        {          
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);

        Hide();
    }

    public static void LoadScene(string sceneName)
    {
        // The static methods all go through Instance, so a LoadingScreen must have run Awake
        // before any of them are called.
        Instance.StartCoroutine(IELoadScene(sceneName));
    }

    public static IEnumerator IELoadScene(string sceneName)
    {
        Show();

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);

        while (!operation.isDone)
        {
            yield return null;
        }

        Hide();
    }

    public static void Show()
    {
        // Only the first child is toggled, so the root object stays active and its coroutine keeps
        // running while the overlay is hidden.
        Instance.transform.GetChild(0).gameObject.SetActive(true);
    }

    public static void Hide()
    {
        Instance.transform.GetChild(0).gameObject.SetActive(false);
    }
}
