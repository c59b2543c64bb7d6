/*
 * Asset holding the bus pass background sprite for one biome.
 */
using UnityEngine;

public class BiomeData : ScriptableObject
{
    [Tooltip("The bus pass's background in this biome.")]
    public Sprite busPassTexture;
}
