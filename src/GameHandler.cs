/*
 * Keeps whether the game has started and mirrors it into FireBall.fireItUp: Setup clears both,
 * StartGame sets both.
 */
using UnityEngine;

public class GameHandler : MonoBehaviour
{
    private bool gameStarted;

    public void Setup()
    {
        gameStarted = false;
        FireBall.fireItUp = false;
    }

    public void StartGame()
    {
        gameStarted = true;
        FireBall.fireItUp = true;
    }

    public bool GetGameStarted()
    {
        return gameStarted;
    }
}
