/// <summary>
/// Plain mutable data holding a player's username and progression value.
/// </summary>
public class Player {

    public string username; 
    public int progression;
}
