using System;
using System.Collections.Generic;

public class BlockCreator
{
    static readonly Random rnd = new Random();

    public void CreateHexaLevel(int levelCount, bool drawn, int[][] board, bool reverse, bool update, int index) { Store(levelCount, drawn, board, reverse, update, index); }
    public void CreateTriLevel(int levelCount, bool drawn, int[][] board, bool reverse, bool update, int index) { Store(levelCount, drawn, board, reverse, update, index); }

    public void RandomHexaLevel(int levelCount, bool drawn, int index)
    {
        CreateHexaLevel(levelCount, drawn, RandomBoard(false, false, BlockGlobal.minBlockTile, BlockGlobal.maxBlockTile, BlockGlobal.blockCount), false, true, index);
    }

    public void RandomTriLevel(int levelCount, bool drawn, int index)
    {
        bool reverse = rnd.Next(2) == 1;
        CreateTriLevel(levelCount, drawn, RandomBoard(true, reverse, BlockGlobal.minBlockTile, BlockGlobal.maxBlockTile, BlockGlobal.blockCount), reverse, true, index);
    }

    /// <summary>Puts the board at index (replacing it on update, else inserting), numbers the levels by place and writes the package.</summary>
    static void Store(int levelCount, bool drawn, int[][] board, bool reverse, bool update, int index)
    {
        BlockGlobal.LoadPackage(BlockGlobal.packageName);
        var levels = BlockGlobal.mPackage.levels;
        while (levels.Count < levelCount) levels.Add(new BlockData.Level { board = BlockGlobal.NewBoard() });
        // A drawn board is the draw control's own array: the level keeps a copy.
        var level = new BlockData.Level { board = drawn ? Array.ConvertAll(board, row => (int[])row.Clone()) : board, reverse = reverse };
        if (update) levels[index] = level; else levels.Insert(index, level);
        for (int i = 0; i < levels.Count; i++) levels[i].num = i;
        BlockGlobal.mPackage.Save(BlockGlobal.packageName);
    }

    // Hexagon: odd-r offset (odd rows sit half a cell right). Triangle: (r, c) points up when r+c is even, down if reverse.
    public static List<(int r, int c)> Neighbours(bool tri, bool reverse, int r, int c)
    {
        var n = new List<(int r, int c)> { (r, c - 1), (r, c + 1) };
        if (tri) n.Add(((r + c) % 2 == 0 != reverse ? r + 1 : r - 1, c));
        else foreach (int d in new[] { -1, 1 }) { n.Add((r + d, c)); n.Add((r + d, r % 2 == 0 ? c - 1 : c + 1)); }
        return n.FindAll(p => p.r >= 0 && p.r < BlockGlobal.boardRows && p.c >= 0 && p.c < BlockGlobal.boardCols);
    }

    /// <summary>count blocks (cells = block number), each of min..max cells connected under the grid's neighbours.</summary>
    public static int[][] RandomBoard(bool tri, bool reverse, int min, int max, int count)
    {
        int[][] board = BlockGlobal.NewBoard();
        for (int k = 1; k <= count; k++)
        {
            int size = rnd.Next(min, max + 1);
            var cells = new List<(int r, int c)>();
            while (cells.Count < size)
            {
                var free = new List<(int r, int c)>();
                for (int r = 0; r < board.Length; r++)
                    for (int c = 0; c < board[r].Length; c++)
                        if (board[r][c] == 0 && (cells.Count == 0 || cells.Exists(p => Neighbours(tri, reverse, p.r, p.c).Contains((r, c))))) free.Add((r, c));
                // Boxed in: start the block again elsewhere.
                if (free.Count == 0) { foreach (var p in cells) board[p.r][p.c] = 0; cells.Clear(); continue; }
                var q = free[rnd.Next(free.Count)];
                board[q.r][q.c] = k;
                cells.Add(q);
            }
        }
        return board;
    }
}
