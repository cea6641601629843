/*
 * An asset that pairs a species key with its animation clip.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewAnimalSpecies", menuName = "Submerged/Animal Species")]
public class AnimalSpecies : ScriptableObject
{
    public string key;
    public AnimationClip animationClip;
}
