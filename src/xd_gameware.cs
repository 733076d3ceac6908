/*
 * Gives the device's unique identifier as Unity's SystemInfo reports it.
 */
using UnityEngine;

public static class xd_gameware
{
    public static string GetDeviceID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
}
