/// <summary>
/// Three module sizes, Small, Medium and Large, with default values 0 to 2.
/// </summary>
public enum ModuleSize {Small, Medium, Large}
