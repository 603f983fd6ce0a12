/*
 * Gives Unity's per-user persistent data folder, read from Application.persistentDataPath on every
 * access.
 */
using UnityEngine;

public static class PathHelper
{
    public static string persistentDataPath { get { return Application.persistentDataPath; } }
}
