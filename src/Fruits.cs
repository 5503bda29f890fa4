/*
 * Holds one shared static palette of five fully opaque colors.
 */
using UnityEngine;

public class Fruits
{
    /// <summary>
    /// Channels are red, green, blue, alpha in 0 to 1; entry 0 is yellow.
    /// </summary>
    public static Color[] color = { new Color(1,1,0,1), new Color(1, 0, 0, 1), new Color(0.5f, 0, 1, 1), new Color(1, 0.25f, 0, 1), new Color(1, 0, 0.5f, 1) };
}
