/*
 * Scene controller for a block level editor that Lua drives through six functions registered under
 * the BlockCreator module. Awake publishes the instance in the static main, and each ToLua_
 * wrapper calls through it, so the Lua functions need a live scene instance. Most handlers take a
 * one-based level index from Lua and turn it into a zero-based package slot. They pick a hexa or
 * trigon branch from BlockGameMode.gameInt, have BlockCreator write the level, reload the package
 * from BlockGlobal.packageName, and cache the level in mLevel. Some handlers also redraw that
 * level through BlockDrawControl.
 */
using UnityEngine;
using System;
using LuaInterface;

public class BlockCreatorScene : MonoBehaviour
{
    public static string libName = "BlockCreator";
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static Lua wrappers reach the scene only through
    /// this property.
    /// </summary>
    public static BlockCreatorScene main { get; private set; }

    
    public GameObject               drawControl;
    internal BlockDrawControl       mDrawCtrl;
    internal BlockCreator           mCreator        = new BlockCreator();
    /// <summary>
    /// Stays null until a handler selects a level, so LoadLevel, which reads mLevel.num, must
    /// follow a selection.
    /// </summary>
    internal BlockData.Level        mLevel          = null;

    void Awake()
    {
        main = this;

        //get draw control
        mDrawCtrl = GCOptimize.X_GetComponent<BlockDrawControl>(drawControl);
    }

    void OnDestroy()
    {
        main = null;
    }

    void LoadLevel()
    {
        // Raises the UI event with num plus one; a level whose num is 4 sends 5.
        M5UI2DParent.CallOnEvent("BLOCKFUN_CREATELEVEL_TEST", mLevel.num+1);
    }

    #region [ clicker event ]
    void OnClickLoad(int index)
    {
        int count = BlockGlobal.mPackage.GetCount();

        // Accepts indices 1 through the package count; with 3 levels, 0 or 4 return without
        // touching mLevel.
        if(index-1 >= count || index < 1)
        {
            return;
        }
        
        mLevel = BlockGlobal.mPackage.levels[index-1];

        LoadLevel();
    }

    void OnClickAddGenerator(int index)
    {
        // Saves the board currently drawn in the editor as a new level.
        int[][] board = mDrawCtrl.GetBoard();

        if(BlockGameMode.gameInt == BlockGameType.HEXA)
        {
            // Only the fifth argument differs from OnClickUpdate, false here and true there; the
            // hexa branch passes false for reverse, while trigon asks the draw control.
            mCreator.CreateHexaLevel(BlockGlobal.levelCount, true, board, false, false, index-1);
        }
        else if(BlockGameMode.gameInt == BlockGameType.TRIGON)
        {
            mCreator.CreateTriLevel(BlockGlobal.levelCount, true, board, mDrawCtrl.IsReverse(), false, index-1);
        }

        //load updated package
        BlockGlobal.LoadPackage(BlockGlobal.packageName);
        // The package is reloaded first so this lookup sees the level mCreator just wrote.
        mLevel = BlockGlobal.mPackage.levels[index-1];
    }

    /// <summary>
    /// Ignores the drawn board, generates a random level into slot index-1, then shows it in the
    /// draw control.
    /// </summary>
    void OnClickRandomGenerator(int index)
    {
        //create action, update package
        if(BlockGameMode.gameInt == BlockGameType.HEXA)
        {
            mCreator.RandomHexaLevel(BlockGlobal.levelCount, false, index-1);
        }
        else if (BlockGameMode.gameInt == BlockGameType.TRIGON)
        {
            mCreator.RandomTriLevel(BlockGlobal.levelCount, false, index-1);
        }

        //load updated package
        BlockGlobal.LoadPackage(BlockGlobal.packageName);
        mLevel = BlockGlobal.mPackage.levels[index-1];

        //load level in draw control
        mDrawCtrl.LoadLevelDraw(mLevel);
    }

    void OnClickUpdate(int index)
    {
        int[][] board = mDrawCtrl.GetBoard();

        //create action, update package
        if(BlockGameMode.gameInt == BlockGameType.HEXA)
        {
            mCreator.CreateHexaLevel(BlockGlobal.levelCount, true, board, false, true, index-1);
        }
        else if (BlockGameMode.gameInt == BlockGameType.TRIGON)
        {
            mCreator.CreateTriLevel(BlockGlobal.levelCount, true, board, mDrawCtrl.IsReverse(), true, index-1);
        }

        //load updated package
        BlockGlobal.LoadPackage(BlockGlobal.packageName);
        mLevel = BlockGlobal.mPackage.levels[index-1];
    }

    /// <summary>
    /// Only changes the drawn board; nothing reaches the package until SaveLevel or AddLevel runs.
    /// </summary>
    void OnClickLoadRandomDraw()
    {
        //load draw control
        mDrawCtrl.SetRandomBoard(BlockGlobal.minBlockTile, BlockGlobal.maxBlockTile, BlockGlobal.blockCount);
    }
    
    void OnClickLoadLevelDraw(int index)
    {
        //load updated package
        BlockGlobal.LoadPackage(BlockGlobal.packageName);
        mLevel = BlockGlobal.mPackage.levels[index-1];

        //load level in draw control
        mDrawCtrl.LoadLevelDraw(mLevel);
    }
    #endregion

    /// <summary>
    /// Exposes the click handlers to Lua under the BlockCreator module; the Lua names differ from
    /// the C# method names, e.g. SaveLevel calls OnClickUpdate.
    /// </summary>
    public static void Register (IntPtr L)
    {
        // Lua names map to handlers: RandomLevelDraw, LoadLevelDraw, LoadRandomDraw, PlayGame to
        // OnClickLoad, SaveLevel to OnClickUpdate, AddLevel to OnClickAddGenerator.
        using (LuaRgsHelper.RgsModule m = LuaRgsHelper.RgsM(libName)) {
            LuaRgsHelper.FunctionX ("RandomLevelDraw",    ToLua_OnClickRandomGenerator);
            LuaRgsHelper.FunctionX ("LoadLevelDraw",      ToLua_OnClickLoadLevelDraw);
            LuaRgsHelper.FunctionX ("LoadRandomDraw",     ToLua_OnClickLoadRandomDraw);
            LuaRgsHelper.FunctionX ("PlayGame", ToLua_OnClickLoad);
            LuaRgsHelper.FunctionX ("SaveLevel",   ToLua_OnClickUpdate);
            LuaRgsHelper.FunctionX ("AddLevel",    ToLua_OnClickAddGenerator);
        }
    }

    #region [ tolua fun ]
    [MonoPInvokeCallback(typeof (LuaCSFunction))]
    static int ToLua_OnClickLoad (IntPtr L) {
        // Reads the first Lua argument as the one-based index; returning 0 tells Lua that no
        // values were pushed back.
        int i_index = LuaRgsHelper.Get<int> (1);
        main.OnClickLoad (i_index);
        return 0;
    }
    [MonoPInvokeCallback(typeof (LuaCSFunction))]
    static int ToLua_OnClickRandomGenerator (IntPtr L) {
        int i_index = LuaRgsHelper.Get<int> (1);
        main.OnClickRandomGenerator (i_index);
        return 0;
    }
    [MonoPInvokeCallback(typeof (LuaCSFunction))]
    static int ToLua_OnClickLoadRandomDraw (IntPtr L) {
        main.OnClickLoadRandomDraw ();
        return 0;
    }
    [MonoPInvokeCallback(typeof (LuaCSFunction))]
    static int ToLua_OnClickLoadLevelDraw (IntPtr L) {
        int i_index = LuaRgsHelper.Get<int> (1);
        main.OnClickLoadLevelDraw (i_index);
        return 0;
    }
    [MonoPInvokeCallback(typeof (LuaCSFunction))]
    static int ToLua_OnClickUpdate (IntPtr L) {
        int i_index = LuaRgsHelper.Get<int> (1);
        main.OnClickUpdate (i_index);
        return 0;
    }
    [MonoPInvokeCallback(typeof (LuaCSFunction))]
    static int ToLua_OnClickAddGenerator (IntPtr L) {
        int i_index = LuaRgsHelper.Get<int> (1);
        main.OnClickAddGenerator (i_index);
        return 0;
    }
    #endregion
}
