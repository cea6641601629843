/*
 * Keeps one scene-wide registry of moving animals and starts a looping animation for each one as
 * it registers. Awake stores the instance in the static manager field, so code that reads manager
 * sees null until Awake has run. RegisterAnimal looks up the animal's species by key in
 * animalSpeciesDatabase. When both an armature and a species clip exist, it adds an Animator and
 * builds a PlayableGraph that plays that clip. Each registration is added to registeredAnimals as
 * an Animal record holding the species, the animal, its Animator and its graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Landfall.TABS;
using UnityEngine.Playables;
using UnityEngine.Animations;


public class MovingAnimalManager : MonoBehaviour
{
    public static MovingAnimalManager manager;
    public List<Animal> registeredAnimals = new List<Animal>();
    public List<AnimalSpecies> animalSpeciesDatabase = new List<AnimalSpecies>();

    public void Awake()
    {
        manager = this;
    }

    public void RegisterAnimal(MovingAnimal animal)
    {
        AnimalSpecies species = GetAnimalSpecies(animal.speciesKey);
        Animator animator = null;
        // Stays the default, unplayed graph value when no clip is set up, and is stored as-is in
        // the Animal record.
        PlayableGraph playableGraph = new PlayableGraph();

        if (animal.armature != null && species?.animationClip != null)
        {
            animator = animal.armature.gameObject.AddComponent<Animator>();
            animator.applyRootMotion = true;

            // The registry count is appended so graphs made for the same species get distinct
            // names; for example, the graph for the fourth registration ends in 3.
            playableGraph = PlayableGraph.Create("MovingAnimal" + animal.speciesKey + registeredAnimals.Count);
            var output = AnimationPlayableOutput.Create(playableGraph, "Animation", animator);

            var clipPlayable = AnimationClipPlayable.Create(playableGraph, species.animationClip);
            var mixerPlayable = AnimationMixerPlayable.Create(playableGraph, 1);

            playableGraph.Connect(clipPlayable, 0, mixerPlayable, 0);
            mixerPlayable.SetInputWeight(0, 1f);

            // Infinite duration keeps the mixer from ever finishing, and its speed scales
            // playback, so a speedMultiplier of 2 runs the clip twice as fast.
            mixerPlayable.SetDuration(double.PositiveInfinity);
            mixerPlayable.SetSpeed(animal.speedMultiplier);

            output.SetSourcePlayable(mixerPlayable);
            playableGraph.Play();
        }

        registeredAnimals.Add(new Animal { species = species, movingAnimal = animal, animator = animator, playableGraph = playableGraph });
    }

    /// <summary>
    /// Linear scan that returns the first species whose key matches; a missing key logs a warning
    /// and yields null.
    /// </summary>
    public AnimalSpecies GetAnimalSpecies(string key)
    {
        for (int i = 0; i < animalSpeciesDatabase.Count; i++)
        {
            AnimalSpecies species = animalSpeciesDatabase[i];
            if (species.key == key) return species;
        }
        Debug.LogWarning("NO SPECIES FOUND FOR ANIMAL WITH KEY:" + key + " RETURNING NULL");
        return null;
    }

    [Serializable]
    public class Animal
    {
        public AnimalSpecies species;
        public MovingAnimal movingAnimal;
        public Animator animator;
        /// <summary>
        /// Excluded from Unity serialization, unlike the other fields of the record.
        /// </summary>
        [NonSerialized]
        public PlayableGraph playableGraph;
    }
}
