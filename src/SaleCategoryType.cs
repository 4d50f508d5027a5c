/// <summary>
/// Sale categories, with None declared last so that it holds the value 10.
/// </summary>
public enum SaleCategoryType {
    Fatigue,
    Hunger,
    Power,
    Water,
    Death,
    Storage,
    Safety,
    Efficiency,
    Cleanliness,
    Money,
    None,
}
