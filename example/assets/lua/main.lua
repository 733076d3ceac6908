-- The game's main script: every event the C# side sends arrives here.
function OnEvent(name, arg)
    print("[Lua] OnEvent " .. name .. " " .. tostring(arg))
    if name == "SCENE_LOAD_FINISHED" then
        -- The level creator: a random drawing saved as level 1, then played.
        BlockCreator.LoadRandomDraw()
        BlockCreator.SaveLevel(1)
        BlockCreator.PlayGame(1)
    end
end
