using System;

public static class GameUpdater
{
    public static void DialogButtonClick(string fn) { throw new NotImplementedException("issue: Start the game"); }
}
