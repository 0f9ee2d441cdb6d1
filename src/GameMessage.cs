/*
 * Read-only record of one in-game notification, holding its title, description, creation game
 * time, an optional linked GameObject, an optional world position and an icon, all set by the
 * constructor.
 */
using UnityEngine;

public class GameMessage
{

    public GameMessage(string title, string description, double gameTime, GameObject GameObject, Vector3? position, Sprite icon)
    {
        this.title = title;
        this.description = description;
        this.gameTime = gameTime;
        this.GameObject = GameObject;
        this.position = position;
        this.icon = icon;
    }

    public string title { get; private set; }
    public string description { get; private set; }
    public double gameTime { get; private set; }
    public GameObject GameObject { get; private set; }
    public Vector3? position { get; private set; }
    public Sprite icon { get; private set; }

}
