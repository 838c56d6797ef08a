// Host program: does what Unity and the scene files would: sets the paths, registers the scenes and prefabs, loads MainMenu and runs frames on the user's actions from standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            string data = Environment.GetEnvironmentVariable("TELDALIN_DATA");
            if (string.IsNullOrEmpty(data))
                data = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TeldaLin");
            Boot(data);
            // A USB radio plugged in: TELDALIN_RADIO names its layout (EdgeTX or FreedomeTX); its controls are <EdgeTX>/axis1 ...
            string radio = Environment.GetEnvironmentVariable("TELDALIN_RADIO");
            if (!string.IsNullOrEmpty(radio))
                UnityEngine.InputSystem.InputSystem.AddDevice(radio);
            Host.realTime = true;
            string line;
            while (!Player.hasQuit && (line = Console.ReadLine()) != null)
            {
                try
                {
                    Console.Write(Host.Do(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            // Closing the game: every object is disabled and destroyed, so the game stores its settings.
            Player.Reset();
        }

        // A fresh player on the data folder, in the main menu.
        public static void Boot(string dataFolder)
        {
            Player.Reset();
            Directory.CreateDirectory(dataFolder);
            Application.persistentDataPath = dataFolder;
            Application.dataPath = Environment.GetEnvironmentVariable("TELDALIN_ASSETS")
                ?? typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Assets").Value;
            // First run: the web radio plays the server stand-in's station (the game's default station is on the internet).
            string config = System.IO.Path.Combine(dataFolder, "config.json");
            if (!File.Exists(config))
                File.WriteAllText(config, "{\"audio\":{\"WebRadioUrl\":\"https://radio.example/radio\"}}");

            EmptyLevelScene.AddPrefabs();
            Player.AddScene("MainMenu", MainMenuScene.Build);
            Player.AddScene("EmptyLevel", EmptyLevelScene.Build);
            Player.Start("MainMenu");
            Player.Frame();
        }
    }
}
