// Stand-in for Jotunn's utilities (Jotunn.Utils, Jotunn.Extensions): loading a PNG into a texture
// (decoded by StbImageSharp), asking whether the server runs a mod, the network compatibility
// attribute, a watcher that reloads a config file when it changes on disk, and BindConfig.
using System;
using System.IO;
using BepInEx.Configuration;
using Jotunn.Managers;
using StbImageSharp;
using UnityEngine;

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, ClientMustHaveMod, ServerMustHaveMod, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }

    public static class ModCompatibility
    {
        public static bool IsModuleOnServer(string guid) => ZNet.instance != null && ZNet.instance.m_serverPlugins.Contains(guid);
    }

    public static class AssetUtils
    {
        // Null when the bytes are no picture; rows run bottom-up as in a texture.
        public static Texture2D LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return null; }
            var texture = new Texture2D(image.Width, image.Height);
            var pixels = new Color[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            texture.SetPixels(pixels);
            return texture;
        }
    }

    // Reloads the file when its text on disk changes, checked every delay milliseconds.
    public class ConfigFileWatcher
    {
        public ConfigFileWatcher(ConfigFile config, long reloadDelay = 1000L)
        {
            var go = new GameObject("ConfigFileWatcher");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Poll>().Watch(config, reloadDelay / 1000f);
        }

        private class Poll : MonoBehaviour
        {
            private ConfigFile _config;
            private float _delay, _next;
            private string _seen;

            internal void Watch(ConfigFile config, float delay)
            {
                _config = config;
                _delay = delay;
                _seen = Read();
            }

            private string Read() => File.Exists(_config.ConfigFilePath) ? File.ReadAllText(_config.ConfigFilePath) : null;

            private void Update()
            {
                if (Time.unscaledTime < _next) return;
                _next = Time.unscaledTime + _delay;
                string text = Read();
                if (text == _seen) return;
                _config.Reload();
                _seen = Read();
            }
        }
    }
}

namespace Jotunn.Extensions
{
    public static class ConfigExtensions
    {
        // Synced entries take the server's value when it sends one.
        public static ConfigEntry<T> BindConfig<T>(this ConfigFile config, string section, string key, T defaultValue, string description,
            bool synced = true, int? order = null, AcceptableValueBase acceptableValues = null)
        {
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, new ConfigDescription(description, acceptableValues));
            if (synced) SynchronizationManager.Instance.AddSynced(entry);
            return entry;
        }
    }
}
