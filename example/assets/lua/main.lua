-- The game's main script: every event the C# side sends arrives here.
function OnEvent(name, arg)
    print("[Lua] OnEvent " .. name .. " " .. tostring(arg))
end
