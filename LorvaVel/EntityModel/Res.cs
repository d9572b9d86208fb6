namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Texts of the entity model's messages. Each text is named by its own English wording, which
    /// is what it gives back.
    /// </summary>
    internal static class Res
    {
        public static string Text(string text)
        {
            return text;
        }
    }
}
