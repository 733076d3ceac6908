using System;

public static class BlockGlobal
{
    const string TODO = "issue: Level creator";
    public static BlockData mPackage;
    public static int levelCount, minBlockTile, maxBlockTile, blockCount;
    public static string packageName;
    public static void LoadPackage(string name) { throw new NotImplementedException(TODO); }
}

public class BlockData
{
    public class Level
    {
        public int num;
    }
    public Level[] levels;
    public int GetCount() { throw new NotImplementedException("issue: Level creator"); }
}

public static class BlockGameType
{
    public const int HEXA = 0, TRIGON = 1;
}

public static class BlockGameMode
{
    public static int gameInt;
}
