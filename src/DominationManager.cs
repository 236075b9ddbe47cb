using UnityEngine;

/// <summary>
/// The team scores of a domination match. Every second the master gives a point to the team that
/// holds each fully captured flag and sends the scores to everyone.
/// </summary>
public class DominationManager : Photon.MonoBehaviour
{
    public static DominationManager Instance;

    public static float captureTime = 5f;
    public static int redScore;
    public static int blueScore;

    void Awake()
    {
        Instance = this;
        redScore = 0;
        blueScore = 0;
    }

    void Start()
    {
        InvokeRepeating("Score", 1f, 1f);
    }

    void Score()
    {
        if (!PhotonNetwork.isMasterClient || NetworkManager.matchOver)
            return;

        int red = redScore;
        int blue = blueScore;
        DominationPoint[] points = MapSettings.Instance.dominationPoints;
        for (int i = 0; i < points.Length; i++)
        {
            if (points[i].scoring >= captureTime)
                blue++;
            else if (points[i].scoring <= -captureTime)
                red++;
        }

        if (red != redScore || blue != blueScore)
            photonView.RPC("SetScore", PhotonTargets.All, red, blue);
    }

    [PunRPC]
    void SetScore(int red, int blue)
    {
        redScore = red;
        blueScore = blue;
    }
}
