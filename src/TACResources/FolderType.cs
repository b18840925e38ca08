namespace TACResources
{
    // The kinds of folder whose last use the save dialogs remember.
    public enum FolderType
    {
        PerfFiles
    }
}
