using UnityEngine;

/// <summary>
/// Base of the game's worlds (tower, hatchery, missions, prestige, energy). Game initialises each
/// one, ticks it with the simulation and tells it of prestiges and of becoming the active world.
/// </summary>
public class World : MonoBehaviour
{
    public Game Game { get { return Game.Instance; } }

    public virtual void Initialise()
    {
    }

    public virtual void SimUpdate(ref SimTime dt)
    {
    }

    public virtual void NotifyPrestige()
    {
    }

    public virtual void NotifyActive(bool active)
    {
    }
}
