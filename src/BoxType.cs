/// <summary>
/// Three box kinds, Common, Energy and Dog, numbered 0 to 2.
/// </summary>
public enum BoxType {Common, Energy, Dog}
