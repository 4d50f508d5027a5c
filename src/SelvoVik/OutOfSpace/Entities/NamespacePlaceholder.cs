namespace SelvoVik.OutOfSpace.Entities
{
    // Imported by the game's files; a namespace exists only with a type in it.
    internal static class NamespacePlaceholder
    {
    }
}
