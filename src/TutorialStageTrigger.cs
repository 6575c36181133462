using UnityEngine;

/// <summary>
/// Advances the tutorial to its stage the first time the player enters the trigger.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class TutorialStageTrigger : MonoBehaviour
{
    [Header("Tutorial")]
    [SerializeField] private IntroGameplayController controller;
    [SerializeField] private int stage;

    private bool fired;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (fired || !controller) return;

        if (other.CompareTag("Player"))
        {
            fired = true;
            controller.OnTriggerReached(stage);
        }
    }
}
