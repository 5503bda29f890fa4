/// <summary>
/// Data record for one opponent, including the GhostPlayer that replays their run.
/// </summary>
public class Opponent
{
    public int time;
    public int rank;
    public string player_id;
    public string player_name;
    public GhostPlayer ghostPlayer;
    public CharacterType character;
}
