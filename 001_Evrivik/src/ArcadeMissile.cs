/*
 * Moves a pooled missile rightward at the configured rocket speed each physics step while the
 * minigame runs, and pools it once it passes the playground's right edge.
 */
using UnityEngine;

public class ArcadeMissile : MonoBehaviour
 {
    private Vector3 movement;

    private void Start()
    {
        movement = new Vector3(Arcade.Instance.GameplayData.rocketSpeed, 0, 0);
    }

    private void FixedUpdate()    
    {
        if (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            transform.position += movement * Time.deltaTime;
            if (transform.localPosition.x > Arcade.Instance.Playground.localPosition.x + Arcade.Instance.Playground.GetWidth() / 2f)
            {
                Arcade.Instance.SendMissileToPool(this);
            }
        }
    }
 }
