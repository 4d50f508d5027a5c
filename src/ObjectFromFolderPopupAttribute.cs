using UnityEngine;

/// <summary>
/// Editor drop-down of the assets with the given extension in a folder, for GameObject fields.
/// </summary>
public class ObjectFromFolderPopupAttribute : PropertyAttribute
{
    public readonly string folder;
    public readonly string extension;
    public readonly bool includeSubfolders;

    public ObjectFromFolderPopupAttribute(string folder, string extension, bool includeSubfolders = true)
    {
        this.folder = folder;
        this.extension = extension;
        this.includeSubfolders = includeSubfolders;
    }
}
