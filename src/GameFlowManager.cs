using System.Linq;
using UnityEngine;

public class GameFlowManager : MonoBehaviour
{
    public static GameFlowManager Instance { get; private set; }

    /// <summary>Raised once, when every pass is stamped and no dialogue is open.</summary>
    public static event System.Action<bool> OnGameEnded;

    [Header("Biome")]
    [SerializeField] private BiomeData currentBiome;

    private bool gameEnded;

    public BiomeData CurrentBiome => currentBiome;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (gameEnded || DialogueManager.IsDialogueActive || PassengerManager.Instance == null) return;
        var passengers = PassengerManager.Instance.Passengers;
        if (passengers.Count == 0 || passengers.Any(p => p.Data.Stamp == StampType.None)) return;

        gameEnded = true;
        // Won when every denied pass was forged and every approved one genuine.
        bool playerWon = passengers.All(p =>
            (p.Data.Stamp == StampType.Denied) == (p.Data.UsesMisspelledSpecies || p.Data.UsesMisspelledDestination));
        OnGameEnded?.Invoke(playerWon);
    }
}
