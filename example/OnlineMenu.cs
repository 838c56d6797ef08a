// Host program: the main menu's login panel and change log panel, with only the objects, fields and wiring their scripts use.
using TeldaLin;
using UnityEngine;

namespace Example
{
    public static class OnlineMenu
    {
        // The login panel is up at start; logging in or skipping hides it (skipping also hides Online).
        public static void Build(MainMenuController menu)
        {
            GameObject panel = Kit.Panel("Login", true);
            var login = panel.AddComponent<LoginPanel>();
            login.mainMenu = menu;
            login.loginPanel = panel;
            login.onlineButton = menu.MainMenu.transform.Find("Online").gameObject;
            login.changeLogPanel = ChangeLog();
            login.inputEmail = Kit.Input(panel, "Email", "E-mail", login.OnEmailChanged);
            login.inputPassword = Kit.Input(panel, "Password", "Password", login.OnPasswordChanged);
            login.inputPassword.contentType = TMPro.TMP_InputField.ContentType.Password;
            login.loadingSpinner = Kit.Text(panel, "Loading", "Logging in...", false).gameObject;
            login.textError = Kit.Text(panel, "Error");
            Kit.Button(panel, "OK", "Log in", login.Login);
            Kit.Button(panel, "Skip", "Skip", login.Skip);
        }

        // The releases newer than this client, one row each: "version - date", then its changes.
        static ChangeLogPanel ChangeLog()
        {
            GameObject panel = Kit.Panel("ChangeLog");
            var log = panel.AddComponent<ChangeLogPanel>();
            log.changeLogPanel = panel;
            Kit.List(panel, "List", out log.scrollContent);
            log.elementChangeLogPrefab = Player.Asset(() =>
            {
                var entry = Kit.Object("Release").AddComponent<ChangeLogEntry>();
                entry.titleText = Kit.Text(entry.gameObject, "Title");
                entry.contentText = Kit.Text(entry.gameObject, "Changes");
                return entry;
            });
            Kit.Button(panel, "Download", "Download", log.Download);
            Kit.Button(panel, "Close", "Close", log.HideChangeLog);
            return log;
        }
    }
}
