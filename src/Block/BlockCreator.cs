using System;

public class BlockCreator
{
    const string TODO = "issue: Level creator";
    public void CreateHexaLevel(int levelCount, bool drawn, int[][] board, bool reverse, bool update, int index) { throw new NotImplementedException(TODO); }
    public void CreateTriLevel(int levelCount, bool drawn, int[][] board, bool reverse, bool update, int index) { throw new NotImplementedException(TODO); }
    public void RandomHexaLevel(int levelCount, bool drawn, int index) { throw new NotImplementedException(TODO); }
    public void RandomTriLevel(int levelCount, bool drawn, int index) { throw new NotImplementedException(TODO); }
}
