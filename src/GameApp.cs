using UnityEngine;

public class GameApp : MonoBehaviour
{
    public static GameApp mInstance;
    public static int mSaveFPS = 30;
}
