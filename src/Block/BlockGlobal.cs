/*
 * Holds the level package that the creator edits, the board size and the random-board settings,
 * and reads and writes the package as JSON under Application.persistentDataPath. LoadPackage
 * replaces mPackage with what the file holds, and BlockData.Save writes a package back in the same
 * shape, so a package saved and loaded again keeps each level's num, reverse and board.
 * BlockGameMode.gameInt picks the grid by comparison with the BlockGameType constants.
 */
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

public static class BlockGlobal
{
    public static BlockData mPackage = new BlockData();
    /// <summary>
    /// minBlockTile..maxBlockTile is the inclusive cell range of each random block and blockCount
    /// the number of blocks: on a 7 by 7 board, 5 blocks of at most 4 cells fill at most 20 of the
    /// 49 cells.
    /// </summary>
    public static int levelCount = 30, minBlockTile = 2, maxBlockTile = 4, blockCount = 5;
    // The one board size of the creator and the draw control.
    public static int boardRows = 7, boardCols = 7;
    public static string packageName = "blocklevels";

    /// <summary>
    /// For example, "blocklevels" gives blocklevels.json in the persistent data folder.
    /// </summary>
    public static string PackagePath(string name) { return Path.Combine(Application.persistentDataPath, name + ".json"); }

    /// <summary>
    /// Each call gives new rows, boardRows by boardCols, all zero; zero is an empty cell and a
    /// block's cells hold its number.
    /// </summary>
    public static int[][] NewBoard()
    {
        var board = new int[boardRows][];
        for (int r = 0; r < boardRows; r++) board[r] = new int[boardCols];
        return board;
    }

    /// <summary>Reads the package file into mPackage; an empty package when there is none.</summary>
    public static void LoadPackage(string name)
    {
        // Reset before the existence check, so a missing file leaves an empty package, not the
        // previous one.
        mPackage = new BlockData();
        string path = PackagePath(name);
        if (!File.Exists(path)) return;
        foreach (JSONNode n in JSON.Parse(File.ReadAllText(path))["levels"].Childs)
        {
            var level = new BlockData.Level { num = n["num"].AsInt, reverse = n["reverse"].AsBool };
            var rows = new List<int[]>();
            foreach (JSONNode row in n["board"].Childs)
            {
                var cells = new List<int>();
                foreach (JSONNode c in row.Childs) cells.Add(c.AsInt);
                rows.Add(cells.ToArray());
            }
            level.board = rows.ToArray();
            mPackage.levels.Add(level);
        }
    }
}

public class BlockData
{
    public class Level
    {
        /// <summary>
        /// The level's place in the list, renumbered by BlockCreator each time it stores a board.
        /// </summary>
        public int num;
        public int[][] board;
        /// <summary>
        /// On triangle boards this flips which cells point up, as BlockCreator.Neighbours reads it.
        /// </summary>
        public bool reverse;
    }
    public List<Level> levels = new List<Level>();
    public int GetCount() { return levels.Count; }

    /// <summary>Writes the package file: {"levels":[{"num","reverse","board":[[cell,..],..]},..]}.</summary>
    public void Save(string name)
    {
        var list = new JSONArray();
        foreach (Level l in levels)
        {
            var board = new JSONArray();
            foreach (int[] row in l.board)
            {
                var cells = new JSONArray();
                foreach (int c in row) cells.Add(c);
                board.Add(cells);
            }
            var n = new JSONClass();
            n["num"] = l.num;
            n["reverse"] = l.reverse;
            n["board"] = board;
            list.Add(n);
        }
        var root = new JSONClass();
        root["levels"] = list;
        // The whole file is rewritten on each save.
        File.WriteAllText(BlockGlobal.PackagePath(name), root.ToString());
    }
}

public static class BlockGameType
{
    public const int HEXA = 0, TRIGON = 1;
}

public static class BlockGameMode
{
    public static int gameInt;
}
