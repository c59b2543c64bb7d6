/*
 * Identity, pass and art data for one passenger; a filled misspelled field marks the pass as
 * forged, and Stamp records the player's verdict during play.
 */
using UnityEngine;

public class PassengerData : ScriptableObject
{
    [Header("Identity")]
    [SerializeField] private string displayName;
    public string species;
    [Tooltip("Set only for a forged pass: the species as the pass misspells it.")]
    public string misspelledSpecies;
    public string destination;
    [Tooltip("Set only for a forged pass: the destination as the pass misspells it.")]
    public string misspelledDestination;
    public string passId;

    [Header("Art")]
    public Sprite portraitSprite;
    public Sprite passPhoto;
    public Sprite sketch;

    /// <summary>The pass's stamp in play.</summary>
    [System.NonSerialized] public StampType Stamp = StampType.None;

    public string DisplayName => displayName;
    /// <summary>
    /// A pass counts as forged when either misspelled field is non-empty; null and empty both mean
    /// genuine.
    /// </summary>
    public bool UsesMisspelledSpecies => !string.IsNullOrEmpty(misspelledSpecies);
    public bool UsesMisspelledDestination => !string.IsNullOrEmpty(misspelledDestination);
}
