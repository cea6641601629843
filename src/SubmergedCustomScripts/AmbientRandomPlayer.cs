/*
 * Plays ambient clips in randomized sequences from one AudioSource. A single coroutine picks
 * clipsPerSequence clips and plays each with random changes to volume and pitch, and optionally to
 * stereo pan or position. After each clip it waits for the clip's length plus a random gap, and it
 * repeats the whole sequence while loopSequence is true. StartPlaying and StopPlaying own the
 * coroutine handle, so only one sequence runs at a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SubmergedCustomScripts
{
    public class AmbientRandomPlayer : MonoBehaviour
    {
        [Header("Audio Clips")]
        [Tooltip("List of ambient audio clips to choose from.")]
        public List<AudioClip> audioClips;

        [Header("🔢 Clip Selection Settings")]
        [Tooltip("How many clips to play in each sequence.")]
        public int clipsPerSequence;

        [Tooltip("Whether to allow the same clip to repeat within one sequence.")]
        public bool allowRepeats = false;

        [Header("⏱️ Interval Settings (seconds)")]
        [Tooltip("Base time between clips.")]
        public float baseInterval;

        [Tooltip("Random extra time added or subtracted from the base interval.")]
        public float randomIntervalRange;

        [Header("🔊 Audio Modulation")]
        [Range(0f, 1f)]
        public float baseVolume;

        [Range(0f, 1f)]
        public float volumeVariance;

        [Range(0.1f, 3f)]
        public float basePitch;

        [Range(0f, 1f)]
        public float pitchVariance;

        [Header("⚙️ Behavior Settings")]
        public bool playOnStart = true;
        public bool loopSequence = true;

        private AudioSource source;
        private Coroutine playRoutine;

        [Header("🌐 Spatial Randomization")]
        [Tooltip("Enable subtle randomization of 2D stereo pan or 3D position.")]
        public bool enableSpatialRandomization = false;

        [Tooltip("How strong the spatial randomization effect is.")]
        [Range(0f, 1f)]
        public float spatialIntensity;

        [Tooltip("For 2D sounds: random left-right pan range (-1 to 1).")]
        [Range(0f, 1f)]
        public float stereoPanRange;

        [Tooltip("For 3D sounds: radius (in meters) around the source position where sounds can randomly play.")]
        public float spatialRadius;

        private Vector3 originalPosition;

        void Awake()
        {
            // Expects an AudioSource on the same object; every playback step uses it.
            source = GetComponent<AudioSource>();
            // Saved so each 3D offset is applied from, and reset to, this local position.
            originalPosition = transform.localPosition;
        }

        void Start()
        {
            if (playOnStart)
                StartPlaying();
        }

        public void StartPlaying()
        {
            // A sequence that is already running is left alone, so repeated calls never stack
            // coroutines.
            if (playRoutine != null) return;
            playRoutine = StartCoroutine(PlayAmbientSequence());
        }

        public void StopPlaying()
        {
            if (playRoutine != null)
            {
                // Only the scheduling stops; a clip that has already started keeps playing.
                StopCoroutine(playRoutine);
                playRoutine = null;
            }
        }

        private System.Collections.IEnumerator PlayAmbientSequence()
        {
            do
            {
                var clipsToPlay = PickRandomClips();
                bool playedAny = false;
                foreach (var clip in clipsToPlay)
                {
                    if (clip == null) continue;

                    // Set base volume & pitch
                    source.volume = Mathf.Clamp(baseVolume + Random.Range(-volumeVariance, volumeVariance), 0f, 1f);
                    source.pitch = Mathf.Clamp(basePitch + Random.Range(-pitchVariance, pitchVariance), 0.1f, 3f);

                    // Apply subtle spatial tweaks (only if enabled)
                    if (enableSpatialRandomization)
                    {
                        // Any blend below fully 3D, including partly spatial sources, takes the
                        // pan branch.
                        if (source.spatialBlend < 1f)
                        {
                            // For 2D sounds: slightly shift stereo panning
                            source.panStereo = Random.Range(-stereoPanRange, stereoPanRange) * spatialIntensity;
                        }
                        else
                        {
                            // For 3D sounds: subtly offset position
                            transform.localPosition = originalPosition + (Random.insideUnitSphere * spatialRadius * spatialIntensity);
                        }
                    }

                    source.clip = clip;
                    source.Play();
                    playedAny = true;
                    // A 4 s clip with baseInterval 2 and range 1 waits 5 to 7 s. clip.length is
                    // the unpitched duration, so a pitch change alters how much of the wait is
                    // left after the clip ends.
                    yield return new WaitForSeconds(clip.length + baseInterval +
                                                    Random.Range(-randomIntervalRange, randomIntervalRange));

                    // Reset position to avoid drift on 3D sources
                    if (enableSpatialRandomization && source.spatialBlend >= 1f)
                        transform.localPosition = originalPosition;
                }

                // Wait a frame when nothing was played so looping cannot stall the game
                if (!playedAny)
                    yield return null;
            } while (loopSequence);

            // Clearing the handle once the loop ends lets StartPlaying begin again.
            playRoutine = null;
        }

        private List<AudioClip> PickRandomClips()
        {
            List<AudioClip> picks = new List<AudioClip>();
            if (audioClips.Count == 0) return picks;

            // Copied so that removing picks never changes audioClips.
            List<AudioClip> pool = new List<AudioClip>(audioClips);

            for (int i = 0; i < clipsPerSequence; i++)
            {
                // Without repeats, clips are drawn without replacement, so 3 clips with
                // clipsPerSequence 5 yield those 3 in random order; with repeats, the pool never
                // shrinks.
                if (pool.Count == 0 && !allowRepeats)
                    break;

                // Integer Random.Range excludes the upper bound, so every pool index can be
                // picked.
                int randomIndex = Random.Range(0, pool.Count);
                picks.Add(pool[randomIndex]);

                if (!allowRepeats)
                    pool.RemoveAt(randomIndex);
            }

            return picks;
        }
    }
}
