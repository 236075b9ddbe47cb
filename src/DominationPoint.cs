using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flag zone of a domination match. Each living vehicle inside pushes scoring toward its team's
/// side, one unit a second: up to +captureTime for blue, down to -captureTime for red.
/// </summary>
public class DominationPoint : MonoBehaviour
{
    public float scoring;

    private List<NetworkTank> inside = new List<NetworkTank>();

    void OnTriggerEnter(Collider other)
    {
        NetworkTank tank = other.GetComponentInParent<NetworkTank>();
        if (tank != null && !inside.Contains(tank))
            inside.Add(tank);
    }

    void OnTriggerExit(Collider other)
    {
        inside.Remove(other.GetComponentInParent<NetworkTank>());
    }

    void Update()
    {
        if (!DominationManager.Instance || NetworkManager.matchOver)
            return;

        int push = 0;
        for (int i = inside.Count - 1; i >= 0; i--)
        {
            if (inside[i] == null)
            {
                inside.RemoveAt(i);
                continue;
            }

            if (inside[i].dead)
                continue;

            Team team = NetworkRoomManager.GetPlayer(inside[i].MyId()).team;
            if (team == Team.blue)
                push++;
            else if (team == Team.red)
                push--;
        }

        scoring = Mathf.Clamp(scoring + push * Time.deltaTime, -DominationManager.captureTime, DominationManager.captureTime);
    }
}
