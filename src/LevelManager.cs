/*
 * Switches the active scene to Leaderboard when LoadLeaderboard is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    public void LoadLeaderboard()
    {
        SceneManager.LoadScene("Leaderboard");
    }
}
