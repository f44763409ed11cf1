// Stand-in for the Windows file drag-and-drop hook (UnityDragAndDropHook, a user32 window hook that reports files
// dropped on the player window). There is no window to hook here: installing and uninstalling only keep the state,
// and no drop is ever reported.
using System.Collections.Generic;

public struct POINT
{
    public int x, y;
    public POINT(int aX, int aY) { x = aX; y = aY; }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

public static class UnityDragAndDropHook
{
    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint);
    public static event DroppedFilesEvent OnDroppedFiles;

    public static bool IsInstalled { get; private set; }
    public static void InstallHook() { IsInstalled = true; }
    public static void UninstallHook() { IsInstalled = false; OnDroppedFiles = null; }
}
