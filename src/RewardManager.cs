/*
 * Component that fetches the shared game event stream when it starts.
 */
using UnityEngine;

public class RewardManager : MonoBehaviour
{
    private void Start()
    {
        var gameStream = Game.gameStream;
    }
}
