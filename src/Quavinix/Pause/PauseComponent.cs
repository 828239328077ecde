/*
 * Gives a GameObject a MonoBehaviour with a public, parameterless Pause method that performs no
 * work.
 */
using UnityEngine;

public class PauseComponent : MonoBehaviour
{
public void Pause()
{
}
}
