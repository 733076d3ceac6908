using System;
using UnityEngine;

public class BlockDrawControl : MonoBehaviour
{
    const string TODO = "issue: Level creator";
    public int[][] GetBoard() { throw new NotImplementedException(TODO); }
    public bool IsReverse() { throw new NotImplementedException(TODO); }
    public void LoadLevelDraw(BlockData.Level level) { throw new NotImplementedException(TODO); }
    public void SetRandomBoard(int min, int max, int count) { throw new NotImplementedException(TODO); }
}
