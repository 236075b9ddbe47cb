/*
 * Serializable record of one player's name, legion, match stats, country, ping, rank and team,
 * kept as public fields with no methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class Player
{
    public string name;
    public string legionName;
    /// <summary>
    /// The death, kill, xp, streak and last-killer values use ObscuredInt, while killedMe, iKilled,
    /// ping and rank below stay plain ints.
    /// </summary>
    public ObscuredInt deads;
    public ObscuredInt kills;
    public ObscuredInt xp;
    public ObscuredInt killStrikeCount;
    public ObscuredInt lastKiller;//the last Player that killed me!!!
    public int killedMe;
    public int iKilled;
    public string countryCode;
    public int ping;
    public int rank;
    public Team team;
}
