/*
 * Shows or hides an assigned arrow object when another script asks.
 */
using UnityEngine;

public class ArrowHint : MonoBehaviour
{
    [SerializeField] private GameObject arrow;

    public void Show() => arrow.SetActive(true);
    public void Hide() => arrow.SetActive(false);
}
