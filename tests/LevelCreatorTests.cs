/*
 * Tests the block level creator: random boards on the hexagon and triangle grids, saving levels
 * into the package under persistentDataPath and reloading them, and running the creator from Lua.
 * Touch restates the grid adjacency independently, so block connectivity is checked without the
 * game's own neighbour code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KeraLua;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelCreatorTests : EngineTest
    {
        public LevelCreatorTests()
        {
            // xUnit makes a new instance for each test, so every test starts with an empty data
            // folder and therefore no saved package.
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        }

        // The grids as documented: hexagon odd-r offset; triangle (r, c) up when r+c is even (flipped by reverse), up ones meet the row below.
        static bool Touch(bool tri, bool rev, (int r, int c) a, (int r, int c) b)
        {
            // On both grids, cells in the same row touch only in adjacent columns.
            if (a.r == b.r) return Math.Abs(a.c - b.c) == 1;
            if (Math.Abs(a.r - b.r) != 1) return false;
            // A triangle is up when (r+c) is even, with reverse flipping this, and it touches the
            // same column one row down. For example, unreversed (0,0) touches (1,0), and (1,0) is
            // down, so it touches (0,0) back.
            if (tri) return a.c == b.c && b.r - a.r == (((a.r + a.c) % 2 == 0) != rev ? 1 : -1);
            // Odd-r hexagons: an even row touches columns c-1 and c in the rows above and below,
            // and an odd row touches c and c+1. For example, (2,3) touches (1,2), (1,3), (3,2) and
            // (3,3).
            return b.c == a.c || b.c == a.c + (a.r % 2 == 0 ? -1 : 1);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void RandomBoardHasConnectedBlocksOfBoundedSize(bool tri, bool rev)
        {
            // Boards are random, so fifty are checked for each grid kind.
            for (int n = 0; n < 50; n++)
            {
                int[][] board = BlockCreator.RandomBoard(tri, rev, 2, 4, 5);
                Assert.Equal(BlockGlobal.boardRows, board.Length);
                var blocks = new Dictionary<int, List<(int r, int c)>>();
                for (int r = 0; r < board.Length; r++)
                    for (int c = 0; c < board[r].Length; c++)
                        if (board[r][c] != 0)
                        {
                            if (!blocks.ContainsKey(board[r][c])) blocks[board[r][c]] = new();
                            blocks[board[r][c]].Add((r, c));
                        }
                // The checks expect block ids exactly 1 to 5, each block holding 2 to 4 cells.
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new SortedSet<int>(blocks.Keys));
                foreach (var cells in blocks.Values)
                {
                    Assert.InRange(cells.Count, 2, 4);
                    var reached = new List<(int r, int c)> { cells[0] };
                    // reached grows while it is walked, like a breadth-first search; the block is
                    // connected exactly when every cell ends up reached.
                    for (int i = 0; i < reached.Count; i++)
                        foreach (var p in cells)
                            if (!reached.Contains(p) && Touch(tri, rev, reached[i], p)) reached.Add(p);
                    Assert.Equal(cells.Count, reached.Count);
                }
            }
        }

        [Fact]
        public void SavesReplaceOrInsertRenumberAndPersist()
        {
            BlockGlobal.LoadPackage(BlockGlobal.packageName);
            Assert.Equal(0, BlockGlobal.mPackage.GetCount());
            var creator = new BlockCreator();
            int[][] hexa = BlockCreator.RandomBoard(false, false, 2, 4, 5), tri = BlockCreator.RandomBoard(true, true, 2, 4, 5);
            // A row-by-row copy, because hexa is changed after saving to show that the stored
            // board is a copy.
            var saved = Array.ConvertAll(hexa, row => (int[])row.Clone());
            creator.CreateHexaLevel(3, true, hexa, false, true, 1);
            hexa[0][0] = 9;
            creator.CreateTriLevel(3, true, tri, true, false, 0);
            creator.RandomTriLevel(3, false, 3);

            // Reloading from disk proves the saves persisted. After reload the levels are
            // renumbered 0 to 3, with the reversed triangle board first, an empty board second,
            // the saved hexagon third and a random board last.
            BlockGlobal.LoadPackage(BlockGlobal.packageName);
            var levels = BlockGlobal.mPackage.levels;
            Assert.Equal(new[] { 0, 1, 2, 3 }, levels.ConvertAll(l => l.num));
            Assert.True(levels[0].reverse);
            Assert.Equal(tri, levels[0].board);
            Assert.Equal(BlockGlobal.NewBoard(), levels[1].board);
            Assert.Equal(saved, levels[2].board);
            Assert.NotEqual(BlockGlobal.NewBoard(), levels[3].board);
        }

        [Fact]
        public void CreatorRunsFromLua()
        {
            LuaToAddonMgr.Init();
            var lua = Lua.FromIntPtr(LuaToAddonMgr.m_L);
            var draw = new GameObject("draw").AddComponent<BlockDrawControl>();
            var scene = new GameObject("creator");
            // Components added to an inactive object wait for activation, so drawControl is set
            // before the scene component starts.
            scene.SetActive(false);
            scene.AddComponent<BlockCreatorScene>().drawControl = draw.gameObject;
            scene.SetActive(true);
            using var log = new ErrorLog();
            foreach (int mode in new[] { BlockGameType.HEXA, BlockGameType.TRIGON })
            {
                BlockGameMode.gameInt = mode;
                // A fresh folder for each mode, so the package starts empty every time.
                Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
                // DoString returns false on success.
                Assert.False(lua.DoString("events = {} function OnEvent(name, arg) events[#events + 1] = name .. ' ' .. arg end BlockCreator.LoadRandomDraw() BlockCreator.SaveLevel(2)"));
                int[][] drawn = draw.GetBoard();
                Assert.False(lua.DoString("BlockCreator.LoadRandomDraw() BlockCreator.LoadLevelDraw(2)"));
                Assert.Equal(drawn, draw.GetBoard());
                Assert.False(lua.DoString("BlockCreator.AddLevel(1) BlockCreator.RandomLevelDraw(3)"));
                // The board saved as level 2 into the empty package sits at index 0, and the drawn
                // board is the random level 3.
                Assert.Equal(drawn, BlockGlobal.mPackage.levels[0].board);
                Assert.Equal(BlockGlobal.mPackage.levels[2].board, draw.GetBoard());
                Assert.NotEqual(drawn, draw.GetBoard());
                Assert.False(lua.DoString($"BlockCreator.PlayGame(3) BlockCreator.PlayGame(0) BlockCreator.PlayGame({BlockGlobal.levelCount + 2}) return table.concat(events, ',')"));
                // Only one event comes through: PlayGame(0) and a number beyond levelCount raise
                // none.
                Assert.Equal("BLOCKFUN_CREATELEVEL_TEST 3", lua.ToString(-1));
                lua.Pop(1);
            }
            Assert.Empty(log.errors);
        }
    }
}
