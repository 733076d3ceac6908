/*
 * Forwards a button click to GameUpdater.DialogButtonClick with the stored luaFunction name.
 */
using UnityEngine;

public class ButtonCallLua : MonoBehaviour {
    [System.NonSerialized]
    public string luaFunction;

    public void onClick()
    {
        GameUpdater.DialogButtonClick(luaFunction);
    }
}
