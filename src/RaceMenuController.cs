/*
 * Controls the in-race pause menu and debug input. Start enables the "Menu" input action map,
 * whose callbacks toggle the pause menu, the Graphy overlay, a simulator restart and config
 * write/read. Pausing shows the menu and menu camera and hides every race canvas. Continuing
 * reverses part of that. Panel buttons show one settings panel at a time.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace TeldaLin
{
    /// <summary>
    /// Receives the Input.IMenuActions callbacks along with plain methods used as UI button
    /// handlers.
    /// </summary>
    public class RaceMenuController : MonoBehaviour, Input.IMenuActions
    {
        public GameObject MainMenu;
        public GameObject MenuCamera;
        public GameObject quad;

        public GameObject OsdCanvas;
        public GameObject OverlayCanvas;
        public GameObject RaceHudCanvas;
        public GameObject ReplayCanvas;
        public GameObject LeaderboardCanvas;
        
        public PlayerInput input;

        public GameObject controlPanel;
        public GameObject graphicsPanel;
        public GameObject audioPanel;

        public Tayx.Graphy.GraphyManager graphy;

        /// <summary>
        /// True while the pause menu is open; the pause action uses it to choose between opening
        /// and closing the menu.
        /// </summary>
        public bool inMenu = false;
        
        void Start()
        {
            inMenu = false;
            // Only the map named "Menu" is enabled here; other maps are left as they are.
            foreach (InputActionMap map in input.actions.actionMaps)
            {
                if (map.name == "Menu")
                {
                    map.Enable();
                }
            }
        }

        void Update()
        {
        
        }

        /// <summary>
        /// Overload with no arguments for UI use; the input callback below also calls it.
        /// </summary>
        public void OnPause()
        {
            inMenu = true;
            MainMenu.SetActive(true);
            MenuCamera.SetActive(true);
            OsdCanvas.SetActive(false);
            OverlayCanvas.SetActive(false);
            RaceHudCanvas.SetActive(false);
            ReplayCanvas.SetActive(false);
            LeaderboardCanvas.SetActive(false);
        }

        public void OnPause(InputAction.CallbackContext context)
        {
            // Only the performed phase acts, so one key press toggles the menu once rather than on
            // every phase.
            if (context.performed)
            {
                if (inMenu)
                {
                    OnContinue();
                }
                else
                {
                    OnPause();
                }
            }
        }

        public void OnDebugMode(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                graphy.ToggleModes();
            }
        }

        public void OnDebugToggle(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                graphy.ToggleActive();
            }
        }


        
        public void OnRestartSim(InputAction.CallbackContext context)
        {
            if (!context.performed)
                return;

            // Returns on a successful restart; a missing quad or Quad component falls through to
            // the log message.
            if (quad != null)
            {
                Quad quadComponent = quad.GetComponent<Quad>();
                if (quadComponent != null)
                {
                    quadComponent.Restart();
                    return;
                }
            
            }
            Debug.Log("bf restart failed");
        }

        public void OnWriteConfigs(InputAction.CallbackContext context)
        {
            if (!context.performed)
                return;

            // The loader is found by object name on every call, so the scene needs an object named
            // "Configuration" that carries a QuadConfigLoader.
            GameObject config = GameObject.Find("Configuration");
            if (config == null)
                return;
            
            QuadConfigLoader loader = config.GetComponent<QuadConfigLoader>();
            if (loader != null)
            {
                loader.WriteConfigs();
            }
        }

        public void OnReadConfigs(InputAction.CallbackContext context)
        {
            if (!context.performed)
                return;

            GameObject config = GameObject.Find("Configuration");
            if (config == null)
                return;

            QuadConfigLoader loader = config.GetComponent<QuadConfigLoader>();
            if (loader != null)
            {
                // User configs are loaded first and then applied to the quad.
                loader.LoadUserConfigs();
                loader.UpdateQuad();
            }
        }

        /// <summary>
        /// Restores the menu, camera and three HUD canvases. ReplayCanvas and LeaderboardCanvas,
        /// which OnPause hid, stay hidden.
        /// </summary>
        public void OnContinue()
        {
            MainMenu.SetActive(false);
            MenuCamera.SetActive(false);
            OsdCanvas.SetActive(true);
            OverlayCanvas.SetActive(true);
            RaceHudCanvas.SetActive(true);
            inMenu = false;
        }

        public void OnControls()
        {
            DisableAllMenuPanels();
            controlPanel.SetActive(true);
        }

        public void OnGraphics()
        {
            DisableAllMenuPanels();
            graphicsPanel.SetActive(true);
        }
        
        public void OnAudio()
        {
            DisableAllMenuPanels();
            audioPanel.SetActive(true);
        }

        /// <summary>
        /// Hiding all three panels first leaves exactly one panel visible after each panel button.
        /// </summary>
        private void DisableAllMenuPanels()
        {
            controlPanel.SetActive(false);
            graphicsPanel.SetActive(false);
            audioPanel.SetActive(false);
        }
        public void OnExit()
        {
            // Loads the main menu through the TrackLoader singleton.
            MonoBehaviourSingleton<TrackLoader>.instance.LoadMainMenu();
        }
    }
}
