using UnityEngine;

public class UIManager : MonoBehaviour
{
  public static UIManager Instance;

  // Switched off to block the UI's input.
  public GameObject eventSystem;

  void Awake()
  {
    Instance = this;
  }
}
