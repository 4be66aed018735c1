/*
 * Shows and hides the pause panel along with the cursor, starting hidden. It closes network
 * connections before loading the main menu or quitting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour {
  [SerializeField] private GameObject pauseMenu;

  private PlayerController playerController;

  private void Start() {
    Toggle(false);
  }
  /*** Toggles pause menu display ***/
  public void Toggle(bool show) {
    pauseMenu.SetActive(show);
    GameManager.ToggleCursor(show);
  }
  public void Toggle() {
    Toggle(!pauseMenu.activeSelf);
  }
  public void LeaveToMainMenu() {
    NetworkManager.CloseConnections();
    LoadingScreen.LoadScene("MainMenu_1");
  }
  public void LeaveToDesktop() {
    NetworkManager.CloseConnections();
    Application.Quit();
  }

}
