/*
 * Keeps the scene's passenger list behind a static Instance set in Awake. Removing a passenger
 * only deactivates its object, so Passengers keeps everyone and GetActivePassengers filters by
 * activeSelf.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassengerManager : MonoBehaviour
{
    public static PassengerManager Instance { get; private set; }

    [Header("Passengers")]
    [SerializeField] private List<Passenger> passengers = new();

    /// <summary>Everyone who boarded, those who left included.</summary>
    public IReadOnlyList<Passenger> Passengers => passengers;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>The passengers still aboard.</summary>
    public List<Passenger> GetActivePassengers() => passengers.FindAll(p => p.gameObject.activeSelf);

    public void RemovePassenger(Passenger passenger)
    {
        passenger.gameObject.SetActive(false);
        // Skipped when no notebook instance is set.
        NotebookPanelUI.Instance?.OnPassengerRemoved(passenger);
    }
}
