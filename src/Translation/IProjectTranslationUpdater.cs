/*
 * Declares the contract for applying imported translations to a project, plus TranslationUpdate, a
 * value type for one translated text. Updates arrive as lists keyed by Guid, together with the
 * project's texts and a force flag, and Update returns an int. TranslationUpdate turns Windows
 * line endings into LF both when built and when compared, and treats null and empty strings as the
 * same value. Equality and hashing therefore agree across both differences.
 */
using System;
using System.Collections.Generic;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Texts;

namespace Zenranix.MelroDex.Translation
{
    public interface IProjectTranslationUpdater
    {
        int Update(IProject project, ProjectTexts projectTexts, Dictionary<Guid, List<TranslationUpdate>> translationsByTextId, bool forceImport);

        public class TranslationUpdate : IEquatable<TranslationUpdate>
        {
            public TranslationUpdate(string languageCode, string sourceText, string translatedText) 
            {
                LanguageCode = languageCode;
                // Key and Text hold only LF line breaks: "a\r\nb" is stored as "a\nb"; null stays
                // null.
                Key = sourceText?.Replace("\r\n", "\n");
                Text = translatedText?.Replace("\r\n", "\n");
            }

            public string LanguageCode { get; }

            public string Key { get; }

            public string Text { get; }

            public bool Equals(TranslationUpdate other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return LanguageCode == other.LanguageCode && IsSameKey(other.Key) && IsSameText(other.Text);
            }

            /// <summary>
            /// The argument may still carry CRLF endings, so it is normalized here as well; the
            /// stored Key already was in the constructor.
            /// </summary>
            public bool IsSameKey(string otherKey)
            {
                return AreSame(Key, otherKey?.Replace("\r\n", "\n"));
            }

            public bool IsSameText(string otherText)
            {
                return AreSame(Text, otherText?.Replace("\r\n", "\n"));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // An exact type match is required, so a derived-class instance is never equal to a
                // base instance through this overload.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((TranslationUpdate) obj);
            }

            public override int GetHashCode()
            {
                // A null Key or Text hashes like an empty string, matching AreSame, where null and
                // empty compare equal; otherwise equal objects could hash differently.
                return System.HashCode.Combine(LanguageCode, Key ?? string.Empty, Text ?? string.Empty);
            }

            private static bool AreSame(string left, string right)
            {
                // Null and empty count as the same value. Any other pair must match ordinally,
                // case included, so "abc" and "ABC" differ.
                bool isLeftNullOrEmpty = string.IsNullOrEmpty(left);
                bool isRightNullOrEmpty = string.IsNullOrEmpty(right);
                if (isLeftNullOrEmpty && isRightNullOrEmpty)
                {
                    return true;
                }

                if (isLeftNullOrEmpty || isRightNullOrEmpty)
                {
                    return false;
                }

                return left.Equals(right, StringComparison.Ordinal);
            }
        }
    }
}
