/*
 * Holds the board the creator edits and its triangle orientation, loading them from a level or
 * filling a fresh random board in the current mode's grid.
 */
using UnityEngine;

/// <summary>The cells the creator draws; drawing them is the renderer's part.</summary>
public class BlockDrawControl : MonoBehaviour
{
    int[][] mBoard = BlockGlobal.NewBoard();
    bool mReverse;

    public int[][] GetBoard() { return mBoard; }
    public bool IsReverse() { return mReverse; }

    public void LoadLevelDraw(BlockData.Level level)
    {
        // The level's own array is kept, not a copy, so drawing here changes that level.
        mBoard = level.board;
        mReverse = level.reverse;
    }

    public void SetRandomBoard(int min, int max, int count)
    {
        mBoard = BlockCreator.RandomBoard(BlockGameMode.gameInt == BlockGameType.TRIGON, mReverse, min, max, count);
    }
}
