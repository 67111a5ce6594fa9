namespace Dorlenia
{
    public static class TranslateExtension
    {
        /// <summary>
        /// "KEY".Translate(args) is TextManager.Translate("KEY", args).
        /// </summary>
        public static string Translate(this string key, params object[] args)
        {
            // Only a shorthand: whatever TextManager.Translate does with the key and args applies
            // unchanged.
            return TextManager.Translate(key, args);
        }
    }
}
