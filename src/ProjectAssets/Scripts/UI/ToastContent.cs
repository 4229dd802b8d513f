/*
 * Bundles the title, body text and sprite shown in a toast. Its helpers build one from raw strings
 * or from I2 localization terms, and fall back to the term itself when no translation exists.
 */
using I2.Loc;
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public struct ToastContent
    {
        public string Title;
        public string Content;
        public Sprite Sprite;

        public static string LocalizeTermFormatted(string term, params object[] args)
        {
            string localizedTerm;

            // When the term has no translation, the raw term is returned and args are ignored.
            // With a translation, a placeholder such as {1} needs at least two args, or
            // string.Format throws.
            if(LocalizationManager.TryGetTermTranslation(term, out localizedTerm))
            {
                return string.Format(localizedTerm, args);
            }

            return term;
        }

        public static string LocalizeTerm(string term)
        {
            string localizedTerm;

            if (LocalizationManager.TryGetTermTranslation(term, out localizedTerm))
            {
                return localizedTerm;
            }

            return term;
        }        

        public static ToastContent CreateRaw(string title, string content, string spriteId)
        {
            // The sprite is resolved from its id through the lookup table when the toast is built.
            return new ToastContent()
            {
                Title = title,
                Content = content,
                Sprite = UiSpriteLookupTable.GetSprite(spriteId)
            };
        }

        public static ToastContent CreateRaw(string title, string content, Sprite sprite)
        {
            return new ToastContent()
            {
                Title = title,
                Content = content,
                Sprite = sprite
            };
        }

        /// <summary>
        /// Only the title and content are localized; spriteId goes to the lookup unchanged.
        /// </summary>
        public static ToastContent CreateLocalized(string titleTerm, string contentTerm, string spriteId)
        {
            return CreateRaw(
                LocalizeTerm(titleTerm),
                LocalizeTerm(contentTerm),
                spriteId
                );
        }
    }
}
