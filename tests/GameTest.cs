using System;
using System.Collections.Generic;
using System.IO;
using Example;
using UnityEngine.InputSystem;
using UnityEngine;

namespace Tests
{
    // A game booted as the host program boots it, on a fresh data folder (with the server stand-in when asked);
    // what the game logs as an error is collected. The keyboard and gamepad are the process's: each game starts and
    // ends with them let go.
    public abstract class GameTest : IDisposable
    {
        protected readonly string data = Path.Combine(Path.GetTempPath(), "teldalin-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> errors = new List<string>();

        protected GameTest(bool server = false)
        {
            if (server)
                TestServer.Start();
            Release();
            Application.logMessageReceived += Log;
            Program.Boot(data);
        }

        public virtual void Dispose()
        {
            Player.Reset();
            Application.logMessageReceived -= Log;
            Directory.Delete(data, true);
            Release();
        }

        static void Release()
        {
            InputSystem.Set("<Keyboard>", 0f);
            InputSystem.Set("<Gamepad>", 0f);
        }

        void Log(string text, string stack, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
                errors.Add(text + "\n" + stack);
        }
    }
}
