/// <summary>
/// Constructable categories: All first, then Workstation, Furniture and Decoration.
/// </summary>
public enum ConstructableType { All, Workstation, Furniture, Decoration }
