/*
 * BepInEx entry point that waits until the SoundPlayer service has a sound bank, then publishes
 * itself as Instance and creates the asset loader. Start runs as a coroutine, so Instance and
 * AssetLoader stay null until that wait ends.
 */
using System.Collections;
using BepInEx;
using HarmonyLib;
using UnityEngine;

[BepInPlugin("BraroRen.LostTerritory", "LostTerritory", "1.0.0")]  
public class Mod : BaseUnityPlugin
{  
    public static Mod Instance { get; private set; }
    public LTAssetLoader AssetLoader { get; private set; }
    public IEnumerator Start()
    {
        new Harmony("BraroRen.LostTerritory").PatchAll(typeof(Mod).Assembly);
        yield return new WaitUntil(() => ServiceLocator.GetService<SoundPlayer>()?.soundBank);
        Debug.Log($"Loading lost territory by the cool team");
        Instance = this;
        AssetLoader = LTAssetLoader.Instance;
        Debug.Log($"Loaded lost territory!");
    }
}
