/*
 * Loads this plugin's config and its embedded asset bundle at startup, then registers eleven suit
 * names with ModelReplacementAPI, each mapped to its own replacement type, and applies Harmony
 * patches. Awake sets the shared config before InitConfig binds the coat option, and loads the
 * bundle before the registrations run.
 */
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

namespace ModelReplacement 
{
    /// <summary>
    /// The hard dependency means the loader will not load this plugin unless the named dependency
    /// plugin is present.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInDependency("meow.ModelReplacementAPI", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        private const string modGUID = "FHSkins.Jallania";
        private const string modName = "FatuiHarbingerSuits";
        private const string modVersion = "2.0.0";

        /// <summary>
        /// Awake assigns this from the plugin's own config file, and InitConfig reads it, so the
        /// assignment must come first.
        /// </summary>
        public static ConfigFile config;
        public static ConfigEntry<bool> capitanoCoat { get; private set; }
        private static void InitConfig()
        {
            // Section and key share one name and the default is true; the entry's Value holds the
            // user's current setting.
            capitanoCoat = Plugin.config.Bind("Il Capitano Coat", "Il Capitano Coat", true, "Disable to take off Capitano's coat");
        }
        private void Awake()
        {
            Plugin.config = base.Config;
            Plugin.InitConfig();
            Assets.PopulateAssets();

            // Each call maps a suit name string to the type used as that suit's model replacement.
            ModelReplacementAPI.RegisterSuitModelReplacement("Il Capitano-The Captain", typeof(ILCAPITANO));
            ModelReplacementAPI.RegisterSuitModelReplacement("Il Dottore-The Doctor", typeof(ILDOTTORE));
            ModelReplacementAPI.RegisterSuitModelReplacement("Arlecchino-The Knave", typeof(ARLECCHINO));
            ModelReplacementAPI.RegisterSuitModelReplacement("Scaramouche-The Balladeer", typeof(SCARAMOUCHE));
            ModelReplacementAPI.RegisterSuitModelReplacement("La Signora-The Fair Lady", typeof(LASIGNORA));
            ModelReplacementAPI.RegisterSuitModelReplacement("Tartaglia-Childe", typeof(TARTAGLIA));
            ModelReplacementAPI.RegisterSuitModelReplacement("Sandrone-Marionette", typeof(SANDRONE));
            ModelReplacementAPI.RegisterSuitModelReplacement("Columbina-The Damselette", typeof(COLUMBINA));
            ModelReplacementAPI.RegisterSuitModelReplacement("Pantalone-Regrator", typeof(PANTALONE));
            ModelReplacementAPI.RegisterSuitModelReplacement("Pierro-The Jester", typeof(PIERRO));
            ModelReplacementAPI.RegisterSuitModelReplacement("Pulcinella-The Rooster", typeof(PULCINELLA));

            // PatchAll applies the Harmony patch classes in this assembly, using the plugin GUID
            // as the Harmony instance id.
            Harmony harmony = new Harmony(modGUID);
            harmony.PatchAll();
            Logger.LogInfo("Plugin " + modGUID + " is loaded!");
        }
    }
    public static class Assets
    {
        /// <summary>
        /// Spaces become underscores, so an assembly named "A B" yields the prefix "A_B".
        /// </summary>
        private static string GetAssemblyName() => Assembly.GetExecutingAssembly().GetName().Name.Replace(" ", "_");

        public static string mainAssetBundleName = "FatuiHarbingerSkins";
        public static AssetBundle MainAssetBundle = null;

        public static void PopulateAssets()
        {
            // The bundle is loaded only once; later calls keep the bundle already stored.
            if (MainAssetBundle == null)
            {
                Console.WriteLine(GetAssemblyName() + "." + mainAssetBundleName);
                // The resource name is the assembly prefix, a dot, then the bundle name, and the
                // stream is disposed once the bundle has been read.
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName() + "." + mainAssetBundleName))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}

namespace EmotionController
{
    public enum GlowMode
    {
        Manual,
        CombatPulse
    }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute { }
}
