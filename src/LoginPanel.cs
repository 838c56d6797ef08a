/*
 * Drives the login screen: it pre-fills stored credentials, forwards edits to the shared
 * NetworkController, runs the login request and maps its result to an error message. A successful
 * login, or a version mismatch, also fetches the change log and hands it to ChangeLogPanel, which
 * opens only for newer releases. Skipping login, or an existing session, hides the screen and
 * returns to the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using TMPro;

namespace TeldaLin
{
    public class LoginPanel : MonoBehaviour
    {
        public MainMenuController mainMenu;
        public GameObject loginPanel;
        public GameObject onlineButton;
        public ChangeLogPanel changeLogPanel;
        public TMP_InputField inputEmail;
        public TMP_InputField inputPassword;
        public GameObject loadingSpinner;
        public TMP_Text textError;

        /// <summary>
        /// Set while a login request is awaited; Login and Skip return early while it is true, so a
        /// second tap can't start another request or skip mid-request.
        /// </summary>
        private bool loggingIn = false;

        void Start()
        {
            // Both checks run; a skipped session also hides the online button.
            if (NetworkController.instance.IsLoggedIn())
            {
                HideLoginScreen();
            }
            if (NetworkController.instance.IsLoggedSkipped())
            {
                HideLoginScreen();
                HideOnlineButton();
            }
            // Fills the fields now for credentials already loaded, and again whenever
            // NetworkController finishes loading them later.
            OnCredentialsLoaded();
            NetworkController.instance.AddOnCredentialsLoadedEvent(OnCredentialsLoaded);
        }

        public void OnCredentialsLoaded()
        {
            if (inputEmail != null)
            {
                inputEmail.SetTextWithoutNotify(NetworkController.instance.email);
            }
            if (inputPassword != null)
            {
                // A fixed mask is shown instead of the stored password; SetTextWithoutNotify
                // doesn't raise the field's change event, so a handler wired to it doesn't receive
                // the mask.
                inputPassword.SetTextWithoutNotify("********");
            }
        }

        public void OnEmailChanged(string updatedEmail)
        {
            NetworkController.instance.email = updatedEmail;
        }

        public void OnPasswordChanged(string updatedPassword)
        {
            NetworkController.instance.password = updatedPassword;
        }

        public async void Login()
        {
            if (loggingIn) return;
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(true);
            }
            loggingIn = true;
            // Uses whatever email and password NetworkController holds, whether loaded from the
            // file or set by the change handlers above.
            WebApi.API_REASON reason = await NetworkController.instance.Login();
            loggingIn = false;
            if (reason == WebApi.API_REASON.SUCCESS)
            {
                // CheckUpdates is not awaited; the login screen hides at once and the change log
                // may appear afterwards.
                CheckUpdates();
                HideLoginScreen();
            }
            else
            {
                switch (reason)
                {
                    case WebApi.API_REASON.NONE: ShowError("Could not connect"); break;
                    case WebApi.API_REASON.ERROR: ShowError("Error"); break;
                    case WebApi.API_REASON.SUCCESS: ShowError("Success"); break;
                    case WebApi.API_REASON.RATE_LIMIT: ShowError("Try again later"); break;
                    case WebApi.API_REASON.LOGIN_WRONG_CREDENTIALS: ShowError("Wrong credentials"); break;
                    case WebApi.API_REASON.LOGIN_ACCOUNT_VERIFICATION: ShowError("Verify account first"); break;
                    case WebApi.API_REASON.LOGIN_ACCOUNT_DISABLED: ShowError("Account disabled"); break;
                    case WebApi.API_REASON.API_VERSION_MISMATCH:
                        ShowError("Version mismatched. Update!");
                        CheckUpdates();
                        break;
                    default: break;
                }
            }
            // Reached for every returned result, so the spinner hides after both success and
            // failure.
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
        }


        private void ShowError(string text)
        {
            if (textError != null)
            {
                textError.text = text;
                textError.enabled = true;
            }
        }

        public void Skip()
        {
            if (loggingIn) return;
            NetworkController.instance.SkipLogin(true);
            HideLoginScreen();
            HideOnlineButton();
        }

        private async void CheckUpdates()
        {
            var resp = await NetworkController.instance.GetChangeLog();
            if (resp.success)
            {
                changeLogPanel.ShowChangeLog(resp.data);
            }
        }

        private void HideLoginScreen()
        {
            mainMenu.OnMainMenu();
            if (loginPanel != null)
            {
                loginPanel.SetActive(false);
            }
        }

        private void HideOnlineButton()
        {
            if (onlineButton != null)
            {
                onlineButton.SetActive(false);
            }
        }
    }
}
